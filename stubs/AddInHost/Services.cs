// Stand-in for the IDE framework's source-model services (scopes, names, references, code
// generation). Not the real framework; it answers plainly from the stand-in's parse trees.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.CodeRush.Core;

namespace DevExpress.CodeRush.StructuralParser
{
    public class ElementTypeFilter
    {
        readonly Type[] _Types;
        public ElementTypeFilter(params Type[] types) { _Types = types; }
        public bool Matches(IElement element) => _Types.Any(t => t.IsInstanceOfType(element));
    }

    public static class SourceModelUtils
    {
        /// <summary>The elements below the scope that pass the filter, in document order.</summary>
        public static IEnumerable<IElement> GetElementEnumerator(IElement scope, ElementTypeFilter filter) =>
            scope.ToLanguageElement().Descendants().Where(filter.Matches);
        public static bool NamesMatch(string first, string second, bool caseSensitive) =>
            string.Equals(first, second, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        public static TypeReferenceExpression SimplifyTypeReference(SourceFile file, TypeReferenceExpression type) => type;
        public static SourceFile GetSourceFileProxy(LanguageElement element) => element.FileNode;
    }

    /// <summary>JavaScript scopes: an element's scope is its innermost enclosing function, else the script.</summary>
    public class ScriptScopeModel
    {
        public static ScriptScopeModel Instance { get; } = new ScriptScopeModel();
        public static bool IsSuitableUsage(IElement element) => element != null && element.InJavaScript();

        public IElement GetScope(IElement element)
        {
            LanguageElement scope = element?.Parent;
            while (scope != null && !(scope is Method) && !(scope is HtmlScriptDefinition) && !(scope is SourceFile))
                scope = scope.Parent;
            return scope;
        }

        public ILocalDeclaration[] GetEqualLocalDeclarations(ILocalDeclaration declaration)
        {
            IElement scope = GetScope(declaration);
            return scope.ToLanguageElement().Descendants().OfType<ILocalDeclaration>()
                .Where(d => (d is Param || d is Variable v && v.IsLocal) && d.Name == declaration.Name && GetScope(d) == scope).ToArray();
        }
        public bool HasDuplicateLocalDeclaration(ILocalDeclaration declaration) => GetEqualLocalDeclarations(declaration).Length > 1;
        public bool InInnerFunction(IElement element) => GetScope(element) is Method function && GetScope(function) is Method;

        /// <summary>The this.x assigned in the nearest enclosing outer scope, or null.</summary>
        public IElement GetNearestContextDeclarationInOuterScope(IElement reference)
        {
            if (!(GetScope(reference) is Method function)) return null;
            IElement outer = GetScope(function);
            return outer.ToLanguageElement().Descendants().OfType<QualifiedElementReference>().FirstOrDefault(q =>
                q.Source is ThisReferenceExpression && q.Name == reference.Name && GetScope(q) == outer
                && q.Parent is Assignment assignment && assignment.LeftSide == q);
        }
    }

    public static class NameCollision
    {
        public static string GetUniqueNameInsideScope(IElement scope, string name) => GetUniqueNameInsideScope(scope, name, true);

        /// <summary>The name, or the name with 1, 2, ... appended while it is declared in the scope.</summary>
        public static string GetUniqueNameInsideScope(IElement scope, string name, bool caseSensitive)
        {
            if (scope == null) return name;
            var comparer = caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
            var names = new HashSet<string>(DeclaredNames(scope.ToLanguageElement()), comparer);
            string result = name;
            for (int i = 1; names.Contains(result); i++)
                result = name + i;
            return result;
        }

        // A type's members; a member's or function's parameters and locals.
        static IEnumerable<string> DeclaredNames(LanguageElement scope)
        {
            if (scope is TypeDeclaration)
                return scope.Nodes.OfType<Member>().Select(m => m.Name);
            return scope.Descendants().Where(e => (e is Param || e is Variable v && v.IsLocal)
                && e.Parent != null && OwnerOf(e) == scope).Select(e => e.Name);
        }

        static LanguageElement OwnerOf(LanguageElement element)
        {
            LanguageElement owner = element.Parent;
            while (owner != null && !(owner is Method) && !(owner is Property) && !(owner is TypeDeclaration) && !(owner is HtmlScriptDefinition) && !(owner is SourceFile))
                owner = owner.Parent;
            return owner;
        }
    }

    public class ReferenceSearcher
    {
        /// <summary>The references bound to the field inside the scope, the declaration left out.</summary>
        public LanguageElementCollection FindReferences(LanguageElement scope, Variable field)
        {
            var result = new LanguageElementCollection();
            Microsoft.CodeAnalysis.ISymbol symbol = Parsing.GetSymbol(field);
            if (symbol == null || scope == null) return result;
            foreach (ElementReferenceExpression reference in scope.Descendants().OfType<ElementReferenceExpression>())
                if (Microsoft.CodeAnalysis.SymbolEqualityComparer.Default.Equals(Parsing.GetSymbol(reference), symbol))
                    result.Add(reference);
            return result;
        }
    }

    /// <summary>Builds the accessors and statements of generated members.</summary>
    public class ElementBuilder
    {
        public Get BuildGetter() => new Get();
        public Set BuildSetter() => new Set();

        public Return AddReturn(LanguageElement parent, string expression)
        {
            Return statement = parent.AddNode(new Return());
            statement.AddNode(new SnippetExpression(expression));
            return statement;
        }

        public Assignment AddAssignment(LanguageElement parent, string left, string right)
        {
            Assignment statement = parent.AddNode(new Assignment());
            statement.LeftSide = statement.AddNode(new SnippetExpression(left));
            statement.Expression = statement.AddNode(new SnippetExpression(right));
            return statement;
        }

        public Statement AddMethodCall(LanguageElement parent, string name, ExpressionCollection arguments, string[] typeArguments) =>
            parent.AddNode(new Statement { SourceText = name + "(" + string.Join(", ", arguments.Select(Generator.Expression)) + ");" });
    }

    /// <summary>Writes elements as code: C# members and statements, JavaScript variables and binary
    /// expressions; an expression that came from source is its source text.</summary>
    static class Generator
    {
        const string NewLine = "\r\n";

        public static string Element(LanguageElement element)
        {
            switch (element)
            {
                case ElementList list:
                    return string.Concat(list.Nodes.Select(Element));
                case AttributeSection section:
                    return "[" + string.Join(", ", section.Nodes.Select(n => n.SourceText)) + "]" + NewLine;
                case Comment comment:
                    return comment.SourceText + NewLine;
                case ImplicitVariable variable:
                    return "var " + variable.Name + " = " + Expression(variable.Expression) + ";" + NewLine;
                case Variable variable:
                    return Modifiers(variable) + (variable.IsReadOnly ? "readonly " : "") + (variable.IsConst ? "const " : "")
                        + TypeName(variable) + " " + variable.Name + (variable.Expression != null ? " = " + Expression(variable.Expression) : "") + ";" + NewLine;
                case Property property:
                    return Modifiers(property) + TypeName(property) + " " + property.Name + NewLine + "{" + NewLine
                        + string.Concat(property.Nodes.Select(Accessor)) + "}" + NewLine;
                case Return statement:
                    return "return" + (statement.Expression != null ? " " + Expression(statement.Expression) : "") + ";" + NewLine;
                case Assignment statement:
                    return Expression(statement.LeftSide) + " = " + Expression(statement.Expression) + ";" + NewLine;
                case Statement statement:
                    return statement.SourceText + NewLine;
                case Expression expression:
                    return Expression(expression);
                default:
                    return element.SourceText + NewLine;
            }
        }

        static string Modifiers(Member member)
        {
            string visibility = member.Visibility == MemberVisibility.Default ? ""
                : member.Visibility == MemberVisibility.ProtectedInternal ? "protected internal "
                : member.Visibility.ToString().ToLowerInvariant() + " ";
            return visibility + (member.IsStatic ? "static " : "");
        }

        static string TypeName(Member member) => member.MemberTypeReference?.ToString() ?? member.MemberType;

        static string Accessor(LanguageElement accessor)
        {
            string body = string.Concat(accessor.Nodes.Select(Element).Select(s => "        " + s));
            return "    " + (accessor is Get ? "get" : "set") + NewLine + "    {" + NewLine + body + "    }" + NewLine;
        }

        public static string Expression(LanguageElement expression)
        {
            switch (expression)
            {
                case null:
                    return string.Empty;
                case BinaryOperatorExpression binary:
                    return binary.LeftText + " " + Operator(binary) + " " + binary.RightText;
                case LanguageElement _ when expression.SourceText != null:
                    return expression.SourceText;
                case QualifiedElementReference qualified:
                    return Expression(qualified.Source) + "." + qualified.Name;
                case ThisReferenceExpression _:
                    return "this";
                case ArgumentDirectionExpression argument:
                    return argument.Direction.ToString().ToLowerInvariant() + " " + Expression(argument.Nodes.FirstOrDefault());
                default:
                    return expression.Name;
            }
        }

        static string Operator(BinaryOperatorExpression binary)
        {
            switch (binary.BinaryOperator)
            {
                case BinaryOperatorType.IdentityEquality: return "===";
                case BinaryOperatorType.Inequality: return "!==";
                case BinaryOperatorType.ValueEquality: return "==";
                case BinaryOperatorType.ValueInequality: return "!=";
                default: return binary.OperatorText;
            }
        }
    }
}
