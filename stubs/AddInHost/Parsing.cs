// Stand-in for the IDE framework's parsers: maps Roslyn (C#) and Esprima (JavaScript, also in the
// <script> blocks of HTML pages) trees onto the stand-in's element classes. Not the real framework.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.StructuralParser;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Js = Esprima.Ast;

namespace DevExpress.CodeRush.Core
{
    static class Parsing
    {
        public static SourceFile Parse(TextDocument document)
        {
            var file = new SourceFile { FilePath = document.FilePath, Document = document, Language = document.LanguageID, SourceText = document.Text };
            file.Range = new SourceRange(new SourcePoint(1, 1), document.GetPoint(document.Text.Length));
            // Only C#, JavaScript and HTML documents get child elements here, so a document in any
            // other language the IDE framework parses, such as Visual Basic, ends up as a file
            // node with nothing under it.
            if (document.LanguageID == "CSharp")
                new CSharpReader(document, file).Read();
            else if (document.LanguageID == "JavaScript")
                new JavaScriptReader(document, 0).Read(file, document.Text);
            else if (document.LanguageID == "HTML")
            {
                // The stub does not parse the page's markup, unlike the IDE framework's HTML
                // parser. Only the text between each script tag and the first closing tag after it
                // becomes elements, as a script definition node with its JavaScript under it.
                foreach (Match match in Regex.Matches(document.Text, @"<script\b[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                {
                    Group code = match.Groups[1];
                    var script = new HtmlScriptDefinition { Language = "JavaScript", SourceText = code.Value };
                    script.Range = new SourceRange(document.GetPoint(code.Index), document.GetPoint(code.Index + code.Length));
                    file.AddNode(script);
                    new JavaScriptReader(document, code.Index).Read(script, code.Value);
                }
            }
            return file;
        }

        /// <summary>Binds the C# files through one compilation of all of them.</summary>
        public static void Bind(IEnumerable<SourceFile> files)
        {
            var csharp = files.Where(f => f.Tree != null).ToList();
            // The only reference is the core library that defines object. Names that come from any
            // other assembly therefore bind to no symbol in this compilation, and GetSymbol
            // returns null for them.
            Compilation compilation = CSharpCompilation.Create("Solution", csharp.Select(f => f.Tree),
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            foreach (SourceFile file in csharp)
                file.Compilation = compilation;
        }

        /// <summary>The symbol an element declares or refers to, or null.</summary>
        public static ISymbol GetSymbol(LanguageElement element)
        {
            SourceFile file = element.FileNode;
            if (element.Syntax == null || file?.Compilation == null || !file.Compilation.ContainsSyntaxTree(element.Syntax.SyntaxTree))
                return null;
            SemanticModel model = file.Compilation.GetSemanticModel(element.Syntax.SyntaxTree);
            return element.Syntax is VariableDeclaratorSyntax ? model.GetDeclaredSymbol(element.Syntax) : model.GetSymbolInfo(element.Syntax).Symbol;
        }
    }

    class CSharpReader
    {
        readonly TextDocument _Document;
        readonly SourceFile _File;
        readonly SyntaxTree _Tree;
        string _Namespace = string.Empty;

        public CSharpReader(TextDocument document, SourceFile file)
        {
            _Document = document;
            _File = file;
            _Tree = CSharpSyntaxTree.ParseText(document.Text, path: document.FilePath);
            file.Tree = _Tree;
        }

        public void Read()
        {
            foreach (SyntaxNode node in _Tree.GetRoot().ChildNodes())
                Add(_File, node);
        }

        SourcePoint Point(int position)
        {
            LinePosition position2 = _Tree.GetLineSpan(new TextSpan(position, 0)).StartLinePosition;
            return new SourcePoint(position2.Line + 1, position2.Character + 1);
        }
        SourceRange Range(int start, int end) => new SourceRange(Point(start), Point(end));
        SourceRange Range(TextSpan span) => Range(span.Start, span.End);

        T Init<T>(T element, SyntaxNode node, int start, int end) where T : LanguageElement
        {
            element.Range = Range(start, end);
            element.SourceText = _Document.Text.Substring(start, end - start);
            element.Syntax = node;
            element.Language = "CSharp";
            return element;
        }
        T Init<T>(T element, SyntaxNode node) where T : LanguageElement => Init(element, node, node.SpanStart, node.Span.End);


        static int StartAfterAttributes(MemberDeclarationSyntax member) =>
            member.AttributeLists.Count > 0 ? member.AttributeLists.Last().GetLastToken().GetNextToken().SpanStart : member.SpanStart;

        static void SetModifiers(Member member, SyntaxTokenList modifiers)
        {
            bool isPublic = modifiers.Any(SyntaxKind.PublicKeyword), isProtected = modifiers.Any(SyntaxKind.ProtectedKeyword);
            bool isInternal = modifiers.Any(SyntaxKind.InternalKeyword), isPrivate = modifiers.Any(SyntaxKind.PrivateKeyword);
            member.Visibility = isPublic ? MemberVisibility.Public : isProtected && isInternal ? MemberVisibility.ProtectedInternal
                : isProtected ? MemberVisibility.Protected : isInternal ? MemberVisibility.Internal : MemberVisibility.Private;
            member.IsDefaultVisibility = !(isPublic || isProtected || isInternal || isPrivate);
            member.IsStatic = modifiers.Any(SyntaxKind.StaticKeyword);
            member.IsReadOnly = modifiers.Any(SyntaxKind.ReadOnlyKeyword);
        }

        void AddAttributes(Member member, MemberDeclarationSyntax syntax)
        {
            foreach (AttributeListSyntax list in syntax.AttributeLists)
            {
                AttributeSection section = member.AddNode(Init(new AttributeSection(), list));
                member.Nodes.Remove(section);
                member.AttributeSections.Add(section);
                foreach (AttributeSyntax attributeSyntax in list.Attributes)
                {
                    var attribute = section.AddNode(Init(new StructuralParser.Attribute { Name = attributeSyntax.Name.ToString() }, attributeSyntax));
                    member.Attributes.Add(attribute);
                    foreach (AttributeArgumentSyntax argument in attributeSyntax.ArgumentList?.Arguments ?? default)
                        if (Add(attribute, argument.Expression) is Expression expression)
                            attribute.Arguments.Add(expression);
                }
            }
            SyntaxTrivia doc = syntax.GetLeadingTrivia().FirstOrDefault(t => t.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia) || t.IsKind(SyntaxKind.MultiLineDocumentationCommentTrivia));
            if (doc != default)
            {
                string text = string.Join("\r\n", ("///" + doc.ToFullString()).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
                member.DocComment = new Comment { SourceText = text.StartsWith("//////") ? text.Substring(3) : text, Language = "CSharp", Parent = member };
            }
            foreach (SyntaxTrivia trivia in syntax.GetLastToken().TrailingTrivia.Where(t => t.IsKind(SyntaxKind.SingleLineCommentTrivia)))
                member.Comments.Add(Init(new Comment { Parent = member }, null, trivia.SpanStart, trivia.Span.End));
        }

        LanguageElement Add(LanguageElement parent, SyntaxNode node)
        {
            switch (node)
            {
                case BaseNamespaceDeclarationSyntax ns:
                {
                    // A namespace becomes a plain LanguageElement in this stub, not the IDE
                    // framework's own namespace element class.
                    LanguageElement element = parent.AddNode(Init(new LanguageElement { Name = ns.Name.ToString() }, ns));
                    string outer = _Namespace;
                    _Namespace = outer.Length == 0 ? ns.Name.ToString() : outer + "." + ns.Name;
                    foreach (MemberDeclarationSyntax member in ns.Members) Add(element, member);
                    _Namespace = outer;
                    return element;
                }
                case BaseTypeDeclarationSyntax type:
                {
                    var element = parent.AddNode(Init(new TypeDeclaration { Name = type.Identifier.Text, Namespace = _Namespace }, type, StartAfterAttributes(type), type.Span.End));
                    element.Kind = type is StructDeclarationSyntax ? LanguageElementType.Struct : type is InterfaceDeclarationSyntax ? LanguageElementType.Interface : LanguageElementType.Class;
                    element.NameRange = Range(type.Identifier.Span);
                    SetModifiers(element, type.Modifiers);
                    AddAttributes(element, type);
                    foreach (SyntaxNode member in type.ChildNodes().OfType<MemberDeclarationSyntax>()) Add(element, member);
                    return element;
                }
                case FieldDeclarationSyntax field:
                    AddVariables(parent, field, field.Declaration, field.Modifiers, StartAfterAttributes(field), false);
                    return null;
                case LocalDeclarationStatementSyntax local:
                    AddVariables(parent, local, local.Declaration, local.Modifiers, local.SpanStart, true);
                    return null;
                case PropertyDeclarationSyntax propertySyntax:
                {
                    var property = parent.AddNode(Init(new Property(propertySyntax.Identifier.Text), propertySyntax, StartAfterAttributes(propertySyntax), propertySyntax.Span.End));
                    property.NameRange = Range(propertySyntax.Identifier.Span);
                    property.MemberType = propertySyntax.Type.ToString();
                    SetModifiers(property, propertySyntax.Modifiers);
                    AddAttributes(property, propertySyntax);
                    if (propertySyntax.ExpressionBody != null)
                        AddReturn(property.AddNode(Init(new Get(), propertySyntax.ExpressionBody)), propertySyntax.ExpressionBody.Expression);
                    foreach (AccessorDeclarationSyntax accessor in propertySyntax.AccessorList?.Accessors ?? default)
                    {
                        LanguageElement element = property.AddNode(accessor.Keyword.IsKind(SyntaxKind.GetKeyword) ? Init(new Get(), accessor) : (LanguageElement)Init(new Set(), accessor));
                        if (accessor.Body != null) Add(element, accessor.Body);
                        else if (accessor.ExpressionBody != null && element is Get) AddReturn(element, accessor.ExpressionBody.Expression);
                        else if (accessor.ExpressionBody != null) Add(element, accessor.ExpressionBody.Expression);
                    }
                    return property;
                }
                case BaseMethodDeclarationSyntax methodSyntax:
                {
                    var method = parent.AddNode(Init(new Method(), methodSyntax, StartAfterAttributes(methodSyntax), methodSyntax.Span.End));
                    SyntaxToken identifier = methodSyntax is MethodDeclarationSyntax m ? m.Identifier : methodSyntax is ConstructorDeclarationSyntax c ? c.Identifier : default;
                    method.Name = identifier.Text;
                    method.NameRange = Range(identifier.Span);
                    method.IsConstructor = methodSyntax is ConstructorDeclarationSyntax;
                    SetModifiers(method, methodSyntax.Modifiers);
                    AddAttributes(method, methodSyntax);
                    foreach (ParameterSyntax parameter in methodSyntax.ParameterList.Parameters)
                    {
                        var param = method.AddNode(Init(new Param(parameter.Identifier.Text), parameter));
                        param.NameRange = Range(parameter.Identifier.Span);
                        param.MemberType = parameter.Type?.ToString();
                    }
                    if (methodSyntax.Body != null) Add(method, methodSyntax.Body);
                    if (methodSyntax.ExpressionBody != null) Add(method, methodSyntax.ExpressionBody.Expression);
                    return method;
                }
                case BlockSyntax block:
                    foreach (StatementSyntax statement in block.Statements) Add(parent, statement);
                    return null;
                case ReturnStatementSyntax returnSyntax:
                {
                    var element = parent.AddNode(Init(new Return(), returnSyntax));
                    if (returnSyntax.Expression != null) Add(element, returnSyntax.Expression);
                    return element;
                }
                case IfStatementSyntax ifSyntax:
                {
                    var element = parent.AddNode(Init(new IfStatement(), ifSyntax));
                    element.Condition = Add(element, ifSyntax.Condition) as Expression;
                    Add(element, ifSyntax.Statement);
                    if (ifSyntax.Else != null) Add(element, ifSyntax.Else.Statement);
                    return element;
                }
                case ExpressionStatementSyntax statement when statement.Expression is AssignmentExpressionSyntax assignment:
                    return AddAssignment(parent, assignment, statement);
                case AssignmentExpressionSyntax assignment:
                    return AddAssignment(parent, assignment, assignment);
                // A statement with no case above, such as a loop or a using block, becomes a plain
                // Statement node here, and the ExpressionSyntax case below likewise turns method
                // calls and literals into plain Expression nodes. The IDE framework has specific
                // element classes for these.
                case StatementSyntax statement:
                    return AddChildren(parent.AddNode(Init(new Statement(), statement)), statement);
                case IdentifierNameSyntax identifier:
                {
                    var element = parent.AddNode(Init(new ElementReferenceExpression { Name = identifier.Identifier.Text }, identifier));
                    element.NameRange = element.Range;
                    return element;
                }
                case MemberAccessExpressionSyntax memberAccess:
                {
                    var element = parent.AddNode(Init(new QualifiedElementReference { Name = memberAccess.Name.Identifier.Text }, memberAccess));
                    element.NameRange = Range(memberAccess.Name.Identifier.Span);
                    element.Source = Add(element, memberAccess.Expression) as Expression;
                    return element;
                }
                case ThisExpressionSyntax thisSyntax:
                    return parent.AddNode(Init(new ThisReferenceExpression(), thisSyntax));
                case ArgumentSyntax argument when !argument.RefKindKeyword.IsKind(SyntaxKind.None):
                {
                    var direction = argument.RefKindKeyword.IsKind(SyntaxKind.OutKeyword) ? ArgumentDirection.Out : argument.RefKindKeyword.IsKind(SyntaxKind.RefKeyword) ? ArgumentDirection.Ref : ArgumentDirection.In;
                    return AddChildren(parent.AddNode(Init(new ArgumentDirectionExpression(direction, null), argument)), argument);
                }
                case PrefixUnaryExpressionSyntax _:
                case PostfixUnaryExpressionSyntax _:
                    return AddChildren(parent.AddNode(Init(new UnaryOperatorExpression(), node)), node);
                case ParenthesizedExpressionSyntax _:
                    return AddChildren(parent.AddNode(Init(new ParenthesizedExpression(), node)), node);
                case BinaryExpressionSyntax binary:
                {
                    var element = parent.AddNode(Init(new BinaryOperatorExpression(), binary));
                    string op = binary.OperatorToken.Text;
                    // Only == and != get their own value here, so every other operator, such as +
                    // or <, is None. The framework's BinaryOperatorType also names those
                    // operators.
                    element.BinaryOperator = op == "==" ? BinaryOperatorType.ValueEquality : op == "!=" ? BinaryOperatorType.ValueInequality : BinaryOperatorType.None;
                    element.OperatorText = op;
                    element.LeftText = _Document.Text.Substring(binary.SpanStart, binary.OperatorToken.SpanStart - binary.SpanStart).TrimEnd();
                    element.RightText = _Document.Text.Substring(binary.OperatorToken.Span.End, binary.Span.End - binary.OperatorToken.Span.End).TrimStart();
                    return AddChildren(element, binary);
                }
                case BaseObjectCreationExpressionSyntax creation:
                {
                    var element = parent.AddNode(Init(new ObjectCreationExpression(), creation));
                    AddChildren(element, creation);
                    if (creation.Initializer != null)
                        element.ObjectInitializer = element.Nodes.OfType<Expression>().LastOrDefault(e => e.Syntax == creation.Initializer);
                    return element;
                }
                case ExpressionSyntax expression:
                    return AddChildren(parent.AddNode(Init(new Expression(), expression)), expression);
                default:
                    AddChildren(parent, node);
                    return null;
            }
        }

        LanguageElement AddChildren(LanguageElement element, SyntaxNode node)
        {
            foreach (SyntaxNode child in node.ChildNodes())
                Add(element, child);
            return element;
        }

        void AddReturn(LanguageElement parent, ExpressionSyntax expression) =>
            Add(parent.AddNode(Init(new Return(), expression)), expression);

        LanguageElement AddAssignment(LanguageElement parent, AssignmentExpressionSyntax assignment, SyntaxNode range)
        {
            var element = parent.AddNode(Init(new Assignment(), range));
            element.LeftSide = Add(element, assignment.Left) as Expression;
            element.Expression = Add(element, assignment.Right) as Expression;
            return element;
        }

        void AddVariables(LanguageElement parent, SyntaxNode declaration, VariableDeclarationSyntax variables, SyntaxTokenList modifiers, int start, bool isLocal)
        {
            var list = new List<Variable>();
            bool isConst = modifiers.Any(SyntaxKind.ConstKeyword);
            foreach (VariableDeclaratorSyntax declarator in variables.Variables)
            {
                Variable variable = isConst ? new Const() : declarator.Initializer != null ? new InitializedVariable() : new Variable();
                parent.AddNode(Init(variable, declarator, start, declaration.Span.End));
                variable.Name = declarator.Identifier.Text;
                variable.NameRange = Range(declarator.Identifier.Span);
                variable.TypeRange = Range(variables.Type.Span);
                variable.MemberType = variables.Type.ToString();
                variable.MemberTypeReference = new TypeReferenceExpression(variable.MemberType) { Range = variable.TypeRange, NameRange = variable.TypeRange };
                SetModifiers(variable, modifiers);
                variable.IsConst = isConst;
                variable.IsLocal = isLocal;
                variable.IsFixedSizeBuffer = modifiers.Any(SyntaxKind.FixedKeyword);
                if (declaration is FieldDeclarationSyntax field)
                    AddAttributes(variable, field);
                if (declarator.Initializer != null)
                    variable.Expression = Add(variable, declarator.Initializer.Value) as Expression;
                variable.DeclarationList = list;
                list.Add(variable);
            }
        }
    }

    class JavaScriptReader
    {
        readonly TextDocument _Document;
        readonly int _Offset;

        public JavaScriptReader(TextDocument document, int offset)
        {
            _Document = document;
            _Offset = offset;
        }

        public void Read(LanguageElement parent, string code)
        {
            Js.Script script;
            try
            {
                script = new Esprima.JavaScriptParser(new Esprima.ParserOptions { Tolerant = true }).ParseScript(code);
            }
            catch (Esprima.ParserException)
            {
                return;
            }
            foreach (Js.Node statement in script.Body)
                Add(parent, statement);
        }

        T Init<T>(T element, Js.Node node) where T : LanguageElement => Init(element, node.Range.Start, node.Range.End);
        T Init<T>(T element, int start, int end) where T : LanguageElement
        {
            element.Range = new SourceRange(_Document.GetPoint(_Offset + start), _Document.GetPoint(_Offset + end));
            element.SourceText = _Document.Text.Substring(_Offset + start, end - start);
            element.Language = "JavaScript";
            return element;
        }
        LanguageElement AddChildren(LanguageElement element, Js.Node node)
        {
            foreach (Js.Node child in node.ChildNodes)
                Add(element, child);
            return element;
        }

        LanguageElement Add(LanguageElement parent, Js.Node node)
        {
            if (node == null) return null;
            switch (node)
            {
                case Js.IFunction function:
                {
                    var method = parent.AddNode(Init(new Method { Name = function.Id?.Name ?? string.Empty }, node));
                    if (function.Id != null) method.NameRange = Init(new LanguageElement(), function.Id).Range;
                    foreach (Js.Node parameter in function.Params)
                    {
                        if (parameter is Js.Identifier identifier)
                        {
                            var param = method.AddNode(Init(new Param(identifier.Name), identifier));
                            param.NameRange = param.Range;
                        }
                        else Add(method, parameter);
                    }
                    Add(method, function.Body);
                    return method;
                }
                case Js.VariableDeclaration declaration:
                {
                    var list = new List<Variable>();
                    foreach (Js.VariableDeclarator declarator in declaration.Declarations)
                    {
                        Variable variable = declarator.Init != null ? new ImplicitVariable() : new Variable();
                        parent.AddNode(Init(variable, declaration));
                        variable.NameRange = Init(new LanguageElement(), declarator.Id).Range;
                        variable.Name = (declarator.Id as Js.Identifier)?.Name;
                        variable.IsLocal = true;
                        variable.Expression = Add(variable, declarator.Init) as Expression;
                        variable.DeclarationList = list;
                        list.Add(variable);
                    }
                    return null;
                }
                case Js.ExpressionStatement statement when statement.Expression is Js.AssignmentExpression assignment:
                    return AddAssignment(parent, assignment, statement);
                case Js.AssignmentExpression assignment:
                    return AddAssignment(parent, assignment, assignment);
                case Js.IfStatement ifStatement:
                {
                    var element = parent.AddNode(Init(new IfStatement(), node));
                    element.Condition = Add(element, ifStatement.Test) as Expression;
                    Add(element, ifStatement.Consequent);
                    Add(element, ifStatement.Alternate);
                    return element;
                }
                case Js.BlockStatement block:
                    AddChildren(parent, block);
                    return null;
                case Js.ReturnStatement _:
                    return AddChildren(parent.AddNode(Init(new Return(), node)), node);
                case Js.Statement _:
                    return AddChildren(parent.AddNode(Init(new Statement(), node)), node);
                case Js.MemberExpression member when !member.Computed && member.Property is Js.Identifier property:
                {
                    var element = parent.AddNode(Init(new QualifiedElementReference { Name = property.Name }, node));
                    element.NameRange = Init(new LanguageElement(), property).Range;
                    element.Source = Add(element, member.Object) as Expression;
                    return element;
                }
                case Js.ThisExpression _:
                    return parent.AddNode(Init(new ThisReferenceExpression(), node));
                case Js.Identifier identifier:
                {
                    var element = parent.AddNode(Init(new ElementReferenceExpression { Name = identifier.Name }, node));
                    element.NameRange = element.Range;
                    return element;
                }
                case Js.BinaryExpression binary:
                {
                    var element = parent.AddNode(Init(new BinaryOperatorExpression(), node));
                    string op = Js.BinaryExpression.GetBinaryOperatorToken(binary.Operator);
                    element.OperatorText = op;
                    element.BinaryOperator = op == "===" ? BinaryOperatorType.IdentityEquality : op == "!==" ? BinaryOperatorType.Inequality
                        : op == "==" ? BinaryOperatorType.ValueEquality : op == "!=" ? BinaryOperatorType.ValueInequality : BinaryOperatorType.None;
                    string text = element.SourceText;
                    int operatorIndex = text.IndexOf(op, binary.Left.Range.End - binary.Range.Start, StringComparison.Ordinal);
                    element.LeftText = text.Substring(0, operatorIndex).TrimEnd();
                    element.RightText = text.Substring(operatorIndex + op.Length).TrimStart();
                    return AddChildren(element, node);
                }
                case Js.UnaryExpression _:
                    return AddChildren(parent.AddNode(Init(new UnaryOperatorExpression(), node)), node);
                case Js.Expression _:
                    return AddChildren(parent.AddNode(Init(new Expression(), node)), node);
                default:
                    AddChildren(parent, node);
                    return null;
            }
        }

        LanguageElement AddAssignment(LanguageElement parent, Js.AssignmentExpression assignment, Js.Node range)
        {
            var element = parent.AddNode(Init(new Assignment(), range));
            element.LeftSide = Add(element, assignment.Left) as Expression;
            element.Expression = Add(element, assignment.Right) as Expression;
            return element;
        }
    }
}
