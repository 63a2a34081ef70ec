/*
 * Tests the Encapsulate Field providers end to end: each run loads one source text into the host,
 * invokes a provider by its menu name at a line and column, and then checks the active document's
 * text or line contents. Options are saved through SetOptions before the run that should see them,
 * and tests that run more than once call Host.CloseAll between runs. Most expected texts are built
 * by string replacement on the Person fixture, so a change in generated layout shows up as a
 * mismatch of whole documents.
 */
using DevExpress.CodeRush.Core;
using Xunit;

namespace Refactor_Declarations.Tests
{
    public class EncapsulateFieldTests : HostTest
    {
        static readonly string Person = Lines(
            "public class Person", "{", "    private string _name;", "",
            "    public void Rename(string name)", "    {", "        _name = name;", "    }", "",
            "    public int NameLength()", "    {", "        return _name.Length;", "    }", "}");
        /// <summary>
        /// The expected generated property, one indent level inside the class, with a block getter
        /// returning the field and a block setter assigning value.
        /// </summary>
        static readonly string Property = Lines(
            "    public string Name", "    {", "        get", "        {", "            return _name;", "        }",
            "        set", "        {", "            _name = value;", "        }", "    }");

        static void SetOptions(EncapsulateFieldOptions options)
        {
            // The storage is disposed as soon as the options are saved.
            using (DecoupledStorage storage = OptEncapsulateField.Storage)
                options.Save(storage);
        }

        /// <summary>
        /// Fails the test unless the provider was available at the point, then returns the whole
        /// text of the active document after the run.
        /// </summary>
        static string Encapsulate(string provider, string text, int line, int column)
        {
            ProviderRun run = Run(provider, line, column, ("Test.cs", text));
            Assert.True(run.Available);
            return Host.ActiveDocument.Text;
        }

        [Fact]
        public void EncapsulatesAFieldAtThePickedTargetAndReplacesTheChosenReferences()
        {
            // Both references become Name, and the property is appended after the last method,
            // directly before the class's closing brace with no blank line in between.
            string expected = Person.Replace("        _name = name;", "        Name = name;").Replace("return _name.Length;", "return Name.Length;")
                .Replace("        return Name.Length;\n    }\n}", "        return Name.Length;\n    }\n" + Property + "\n}");
            Assert.Equal(expected, Encapsulate("Encapsulate Field", Person, 3, 20));
        }

        [Fact]
        public void TheReadOnlyVariantHasOnlyAGetterAndKeepsAssignmentsOnTheField()
        {
            string text = Encapsulate("Encapsulate Field (read-only)", Person, 3, 20);
            // The getter is still generated at the end of the class, but no "set" may appear
            // anywhere in the text.
            Assert.Contains("            return _name;\n        }\n    }\n}", text);
            Assert.DoesNotContain("set", text);
            Assert.Equal("        _name = name;", Host.ActiveDocument.GetLine(7));
            Assert.Equal("        return Name.Length;", Host.ActiveDocument.GetLine(12));
        }

        [Fact]
        public void TheIdeVariantHandsTheFieldToTheIdeInCSharpOnly()
        {
            // The text stays unchanged; the only effect is one logged IDE command carrying the
            // point 3:20.
            Assert.Equal(Person, Encapsulate("Encapsulate Field (VS)", Person, 3, 20));
            Assert.Equal(new[] { "IDE command: Refactor.EncapsulateField at 3:20" }, Host.Log);
            Host.CloseAll();
            // A JavaScript file makes this variant not offered at all, which is stricter than
            // merely unavailable.
            Assert.False(Run("Encapsulate Field (VS)", 1, 5, ("a.js", "var x = 1;")).Offered);
        }

        [Fact]
        public void IsNotOfferedForReferencesConstantsInitializersExistingPropertiesOrFieldOnlyAttributes()
        {
            string text = Lines("using System;", "using System.Collections.Generic;",
                "[AttributeUsage(AttributeTargets.Field)] public class FieldOnlyAttribute : Attribute { }",
                "[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class AnyAttribute : Attribute { }",
                "public class Cases", "{",
                "    const int Max = 3;",
                "    private readonly int _fixed;",
                "    private int _age;",
                "    private List<int> _list = new List<int> { 1 };",
                "    [FieldOnly] private int _tagged;",
                "    [Any] private int _marked;",
                "    public int Age { get { return _age; } }",
                "    public int Twice() { return _age * 2; }",
                "}");
            // Closes every document first so each probe starts from a fresh copy of the text.
            bool Available(string provider, int line, int column)
            {
                Host.CloseAll();
                return Run(provider, line, column, ("Cases.cs", text)).Available;
            }
            Assert.False(Available("Encapsulate Field", 7, 15));
            Assert.False(Available("Encapsulate Field", 8, 26));
            Assert.True(Available("Encapsulate Field (read-only)", 8, 26));
            Assert.False(Available("Encapsulate Field", 9, 17));
            Assert.False(Available("Encapsulate Field", 10, 23));
            Assert.False(Available("Encapsulate Field", 11, 29));
            Assert.True(Available("Encapsulate Field", 12, 23));
            Assert.False(Available("Encapsulate Field", 14, 33));
        }

        [Fact]
        public void PlacesThePropertyAboveOrBelowAndReplacesAllOrNoReferences()
        {
            // Above with no replacement puts the property right after the class's opening brace
            // and leaves both references on _name.
            SetOptions(new EncapsulateFieldOptions { PropertyPosition = MemberPosition.Above, ReplaceMethod = ReplaceMethod.None });
            Assert.Equal(Person.Replace("{\n    private string _name;", "{\n" + Property + "\n    private string _name;"), Encapsulate("Encapsulate Field", Person, 3, 20));
            Host.CloseAll();
            // Below with automatic replacement puts the property directly after the field line,
            // ahead of the original blank line, and replaces both references.
            SetOptions(new EncapsulateFieldOptions { PropertyPosition = MemberPosition.Below, ReplaceMethod = ReplaceMethod.Automatic });
            Assert.Equal(Person.Replace("    private string _name;\n", "    private string _name;\n" + Property + "\n")
                .Replace("        _name = name;", "        Name = name;").Replace("return _name.Length;", "return Name.Length;"),
                Encapsulate("Encapsulate Field", Person, 3, 20));
        }

        [Fact]
        public void KeepsOnTheFieldTheReferencesThatAPropertyCannotTake()
        {
            string text = Lines("public struct Counter", "{", "    private int _count;",
                "    public Counter(int start) { _count = start; Use(_count); }",
                "    public static void Use(int n) { }",
                "    public void Bump(ref int n) { }",
                "    public int Next() { Bump(ref _count); return _count; }",
                "    public int Step() { (_count)++; _count--; return _count; }", "}");
            string result = Encapsulate("Encapsulate Field (read-only)", text, 3, 17);
            // Constructor uses, ref arguments and ++ or -- operands keep the field; only the plain
            // returns switch to Count.
            Assert.Contains("public Counter(int start) { _count = start; Use(_count); }", result);
            Assert.Contains("public int Next() { Bump(ref _count); return Count; }", result);
            Assert.Contains("public int Step() { (_count)++; _count--; return Count; }", result);
            // This occurrence is the generated getter's body.
            Assert.Contains("return _count;", result);
        }

        [Fact]
        public void MakesTheFieldPrivateOrKeepsItsVisibilityAsTheOptionsSay()
        {
            string text = Lines("public class Counter", "{", "    public int count;", "}");
            SetOptions(new EncapsulateFieldOptions { PropertyPosition = MemberPosition.Below });
            // With only the position set, the public field becomes private and the property Count
            // follows it.
            Assert.StartsWith(Lines("public class Counter", "{", "    private int count;", "    public int Count"), Encapsulate("Encapsulate Field", text, 3, 16));
            Host.CloseAll();
            // Keeping the source visibility leaves the field public.
            SetOptions(new EncapsulateFieldOptions { PropertyPosition = MemberPosition.Below, ChangeFieldVisibility = false, UseSourceVisibility = true });
            Assert.StartsWith(Lines("public class Counter", "{", "    public int count;", "    public int Count"), Encapsulate("Encapsulate Field", text, 3, 16));
            Host.CloseAll();
            // Taking the visibility from the options makes the field private even though
            // ChangeFieldVisibility is false.
            SetOptions(new EncapsulateFieldOptions { PropertyPosition = MemberPosition.Below, ChangeFieldVisibility = false, FieldVisibilityAccordingOptions = true });
            Assert.StartsWith(Lines("public class Counter", "{", "    private int count;"), Encapsulate("Encapsulate Field", text, 3, 16));
        }

        [Fact]
        public void PersistentTypesSetThroughSetPropertyValueAndAParameterOfThePropertysNameGetsThis()
        {
            SetOptions(new EncapsulateFieldOptions { PropertyPosition = MemberPosition.Below, ReplaceMethod = ReplaceMethod.Automatic });
            string stored = Lines("[Persistent]", "public class Stored", "{", "    private string _title;", "}");
            // In a type marked [Persistent] the setter passes the property name, the field by ref
            // and value to SetPropertyValue instead of assigning.
            Assert.Contains("            SetPropertyValue(\"Title\", ref _title, value);", Encapsulate("Encapsulate Field", stored, 4, 20));
            Host.CloseAll();
            string person = Lines("public class Person", "{", "    private string _name;", "    public void Rename(string Name) { _name = Name; }", "}");
            // The parameter named Name would hide the new property, so the replaced reference is
            // qualified with this.
            Assert.Contains("public void Rename(string Name) { this.Name = Name; }", Encapsulate("Encapsulate Field", person, 3, 20));
        }

        [Fact]
        public void ACancelledPickerLeavesTheTextUnchanged()
        {
            // The provider still reports itself available, but cancelling the picker must leave
            // the document exactly as loaded.
            Host.CancelPicker = true;
            Assert.Equal(Person, Encapsulate("Encapsulate Field", Person, 3, 20));
        }
    }
}
