// Stand-in for the IDE framework's structural parser: the element classes that the parsers in
// Parsing.cs build from Roslyn and Esprima trees. Not the real framework.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using DevExpress.CodeRush.Core;

namespace DevExpress.CodeRush.StructuralParser
{
    public enum LanguageElementType { Unknown, SourceFile, Namespace, Class, Struct, Interface, Variable, Property, Method, Param, Get, Set, Statement, Return, Assignment, IfStatement, Expression, BinaryOperatorExpression, Attribute, AttributeSection, Comment }
    public enum MemberVisibility { Default, Public, Protected, Internal, ProtectedInternal, Private }
    public enum BinaryOperatorType { None, IdentityEquality, Inequality, ValueEquality, ValueInequality }
    public enum ArgumentDirection { In, Out, Ref }
    public enum MethodTypeEnum { Void, Function, Constructor, ManagedPropertyImplementation }

    public interface IElement
    {
        string Name { get; }
        string FullName { get; }
        SourceRange FirstRange { get; }
        SourceRange FirstNameRange { get; }
        LanguageElement Parent { get; }
        IElementCollection Children { get; }
        ITypeElement ParentType { get; }
        LanguageElement ToLanguageElement();
        bool IsParentedBy(IElement element);
        LanguageElement GetParent(LanguageElementType type);
        LanguageElement GetParentStatementOrVariable();
        bool InJavaScript();
    }
    public interface IElementCollection : IEnumerable { int Count { get; } }
    public interface IExpression : IElement { }
    public interface IExpressionCollection : IEnumerable { int Count { get; } }
    public interface IStatement : IElement { }
    public interface IBaseVariable : IElement { }
    public interface ILocalDeclaration : IElement { }
    public interface IParameterElement : ILocalDeclaration { }
    public interface IVariableDeclarationStatement : ILocalDeclaration, IStatement
    {
        TypeReferenceExpression Type { get; }
        Expression Expression { get; }
        bool IsLocal { get; }
    }
    public interface IImplicitVariable : IVariableDeclarationStatement { }
    public interface IBinaryOperatorExpression : IExpression { BinaryOperatorType BinaryOperator { get; } }
    public interface IIfStatement : IStatement { Expression Condition { get; } }
    public interface IQualifiedElementReferenceExpression : IExpression { Expression Source { get; } }
    public interface IThisReferenceExpression : IExpression { }
    public interface IAssignmentStatement : IStatement
    {
        Expression LeftSide { get; }
        Expression Expression { get; }
    }
    public interface IParenthesizedExpression : IExpression { }
    public interface IUnaryOperatorExpression : IExpression { }
    public interface IHtmlScriptDefinition : IElement { SourceRange CodeRange { get; } }
    public interface ITypeElement : IElement { IAttributeElementCollection Attributes { get; } }
    public interface IAttributeElement : IElement { IExpressionCollection Arguments { get; } }
    public interface IAttributeElementCollection : IEnumerable { }

    public class LanguageElementCollection : List<LanguageElement>, IElementCollection { }
    public class NodeList : LanguageElementCollection { }
    public class ExpressionCollection : List<Expression>, IExpressionCollection { }
    public class AttributeElementCollection : List<IAttributeElement>, IAttributeElementCollection { }

    public class LanguageElement : IElement
    {
        public string Name { get; set; }
        public SourceRange Range { get; set; } = SourceRange.Empty;
        public SourceRange NameRange { get; set; } = SourceRange.Empty;
        public LanguageElement Parent { get; set; }
        public NodeList Nodes { get; private set; } = new NodeList();
        public int NodeCount => Nodes.Count;
        public virtual LanguageElementType ElementType => LanguageElementType.Unknown;
        /// <summary>The source text at parse time (ToString), and the language it is in.</summary>
        internal string SourceText;
        internal string Language;
        /// <summary>The Roslyn node the element came from, for binding names.</summary>
        internal Microsoft.CodeAnalysis.SyntaxNode Syntax;

        public virtual string FullName => Name;
        public SourceRange FirstRange => Range;
        public SourceRange FirstNameRange => NameRange;
        public IElementCollection Children => Nodes;
        public ITypeElement ParentType => GetParentTypeDeclaration() as ITypeElement;
        public SourceFile FileNode => this as SourceFile ?? Parent?.FileNode;
        public TextDocument Document => FileNode?.Document;
        public LanguageElement Solution => Host.Solution;

        public LanguageElement ToLanguageElement() => this;
        public bool InJavaScript() => Core.CodeRush.Language.GetLanguageID(this) == "JavaScript";

        public T AddNode<T>(T node) where T : LanguageElement
        {
            node.Parent = this;
            Nodes.Add(node);
            return node;
        }

        public bool IsParentedBy(IElement element)
        {
            for (LanguageElement parent = Parent; parent != null; parent = parent.Parent)
                if (parent == element) return true;
            return false;
        }

        LanguageElement FindParent(Func<LanguageElement, bool> match, bool self = false)
        {
            for (LanguageElement element = self ? this : Parent; element != null; element = element.Parent)
                if (match(element)) return element;
            return null;
        }

        public LanguageElement GetParent(LanguageElementType type) => FindParent(e => e.ElementType == type);
        public LanguageElement GetParentStatementOrVariable() => FindParent(e => e is IStatement || e is Variable, true);
        public LanguageElement GetParentClassInterfaceStructOrModule() => FindParent(e => e is TypeDeclaration);
        public LanguageElement GetParentTypeDeclaration() => GetParentClassInterfaceStructOrModule();
        public Method GetParentMethod() => (Method)FindParent(e => e is Method);
        public LanguageElement GetParentMethodOrProperty() => FindParent(e => e is Method || e is Property);

        /// <summary>All elements below this one, in document order.</summary>
        public IEnumerable<LanguageElement> Descendants()
        {
            foreach (LanguageElement node in Nodes)
            {
                yield return node;
                foreach (LanguageElement descendant in node.Descendants())
                    yield return descendant;
            }
        }

        /// <summary>
        /// Only the node list is new here: the clone holds the same child objects, which still name
        /// the original as Parent. The real Clone copies the child elements as well.
        /// </summary>
        public virtual LanguageElement Clone()
        {
            LanguageElement clone = (LanguageElement)MemberwiseClone();
            clone.Nodes = new NodeList();
            clone.Nodes.AddRange(Nodes);
            return clone;
        }

        public override string ToString() => SourceText ?? Core.CodeRush.Language.GenerateElement(this).TrimEnd('\r', '\n');
    }

    public class SourceFile : LanguageElement
    {
        public string FilePath { get; internal set; }
        internal new TextDocument Document;
        internal Microsoft.CodeAnalysis.SyntaxTree Tree;
        internal Microsoft.CodeAnalysis.Compilation Compilation;
        public override LanguageElementType ElementType => LanguageElementType.SourceFile;
    }

    public class SolutionElement : LanguageElement { }

    public class HtmlScriptDefinition : LanguageElement, IHtmlScriptDefinition
    {
        public SourceRange CodeRange => Range;
    }

    public class Comment : LanguageElement
    {
        public override LanguageElementType ElementType => LanguageElementType.Comment;
    }

    public class Member : LanguageElement
    {
        public MemberVisibility Visibility { get; set; }
        public bool IsDefaultVisibility { get; set; }
        public bool IsStatic { get; set; }
        public bool IsReadOnly { get; set; }
        public string MemberType { get; set; }
        public TypeReferenceExpression MemberTypeReference { get; set; }
        public NodeList Comments { get; } = new NodeList();
        public int CommentCount => Comments.Count;
        public LanguageElement DocComment { get; set; }
        public NodeList Attributes { get; } = new NodeList();
        public int AttributeCount => Attributes.Count;
        public NodeList AttributeSections { get; } = new NodeList();
        public int AttributeSectionsCount => AttributeSections.Count;
    }

    public class TypeDeclaration : Member, ITypeElement
    {
        internal LanguageElementType Kind = LanguageElementType.Class;
        internal string Namespace;
        public override LanguageElementType ElementType => Kind;
        public bool IsTypeDef => false;
        public override string FullName => string.IsNullOrEmpty(Namespace) ? Name : Namespace + "." + Name;
        public IEnumerable<Property> AllProperties => Nodes.OfType<Property>();
        IAttributeElementCollection ITypeElement.Attributes
        {
            get
            {
                var result = new AttributeElementCollection();
                result.AddRange(Attributes.OfType<IAttributeElement>());
                return result;
            }
        }
    }
    public class ManagedClass : TypeDeclaration { }
    public class ManagedStruct : TypeDeclaration { }

    public class Variable : Member, IBaseVariable, IVariableDeclarationStatement
    {
        internal List<Variable> DeclarationList;
        public override LanguageElementType ElementType => LanguageElementType.Variable;
        public SourceRange TypeRange { get; set; } = SourceRange.Empty;
        public Expression Expression { get; set; }
        public TypeReferenceExpression Type => MemberTypeReference;
        public bool IsLocal { get; set; }
        public bool IsConst { get; set; }
        public bool IsField => Parent is TypeDeclaration;
        public bool IsTypeDef => false;
        public bool IsFixedSizeBuffer { get; set; }
        /// <summary>
        /// Always null here, so no name in this model ever reports array modifiers.
        /// </summary>
        public ExpressionCollection ArrayNameModifiers => null;
        public bool IsInDeclarationList => DeclarationList != null && DeclarationList.Count > 1;
        public Variable GetLastVariableFromList() => DeclarationList != null ? DeclarationList[DeclarationList.Count - 1] : this;
        public IElementCollection FindAllReferences() => new ReferenceSearcher().FindReferences(Host.Solution, this);
    }
    public class InitializedVariable : Variable { }
    public class Const : InitializedVariable { }
    public class ImplicitVariable : InitializedVariable, IImplicitVariable
    {
        public ImplicitVariable() { }
        public ImplicitVariable(string name) { Name = name; }
    }

    public class Param : Member, IParameterElement
    {
        public Param(string name) { Name = name; }
        public override LanguageElementType ElementType => LanguageElementType.Param;
    }

    public class Property : Member
    {
        public Property(string name) { Name = name; }
        public override LanguageElementType ElementType => LanguageElementType.Property;
        public Get Getter => Nodes.OfType<Get>().FirstOrDefault();
        public Set Setter => Nodes.OfType<Set>().FirstOrDefault();
    }
    public class Get : LanguageElement
    {
        public override LanguageElementType ElementType => LanguageElementType.Get;
    }
    public class Set : LanguageElement
    {
        public override LanguageElementType ElementType => LanguageElementType.Set;
        /// <summary>
        /// The body is empty here, so the parameter is never added to the setter's nodes.
        /// </summary>
        public void AddParameter(Param param) { }
    }

    /// <summary>A method, constructor, or JavaScript function.</summary>
    public class Method : Member
    {
        public override LanguageElementType ElementType => LanguageElementType.Method;
        public bool IsConstructor { get; set; }
        public StringCollection Handles { get; } = new StringCollection();
        /// <summary>
        /// Never gives Void here: every method that is not a constructor reports Function,
        /// including one declared void.
        /// </summary>
        public MethodTypeEnum MethodType => IsConstructor ? MethodTypeEnum.Constructor : MethodTypeEnum.Function;
    }

    public class Statement : LanguageElement, IStatement
    {
        public override LanguageElementType ElementType => LanguageElementType.Statement;
    }
    public class Return : Statement
    {
        public override LanguageElementType ElementType => LanguageElementType.Return;
        public Expression Expression => Nodes.OfType<Expression>().FirstOrDefault();
    }
    public class IfStatement : Statement, IIfStatement
    {
        public override LanguageElementType ElementType => LanguageElementType.IfStatement;
        public Expression Condition { get; set; }
    }
    public class Assignment : Statement, IAssignmentStatement
    {
        public override LanguageElementType ElementType => LanguageElementType.Assignment;
        public Expression LeftSide { get; set; }
        public Expression Expression { get; set; }
    }

    public class Expression : LanguageElement, IExpression
    {
        public override LanguageElementType ElementType => LanguageElementType.Expression;
    }
    public class ElementReferenceExpression : Expression { }
    public class QualifiedElementReference : ElementReferenceExpression, IQualifiedElementReferenceExpression
    {
        public QualifiedElementReference() { }
        public QualifiedElementReference(Expression source, string name, SourceRange nameRange)
        {
            Source = source;
            Name = name;
            NameRange = nameRange;
        }
        public Expression Source { get; set; }
    }
    public class ThisReferenceExpression : Expression, IThisReferenceExpression { }
    public class ArgumentDirectionExpression : Expression
    {
        public ArgumentDirectionExpression(ArgumentDirection direction, Expression expression)
        {
            Direction = direction;
            if (expression != null) AddNode(expression);
        }
        public ArgumentDirection Direction { get; }
    }
    public class UnaryOperatorExpression : Expression, IUnaryOperatorExpression { }
    public class ParenthesizedExpression : Expression, IParenthesizedExpression { }
    public class BinaryOperatorExpression : Expression, IBinaryOperatorExpression
    {
        public override LanguageElementType ElementType => LanguageElementType.BinaryOperatorExpression;
        public BinaryOperatorType BinaryOperator { get; set; }
        /// <summary>The operator as written, and the source text on either side of it.</summary>
        internal string OperatorText, LeftText, RightText;
    }
    public class ObjectCreationExpression : Expression
    {
        public Expression ObjectInitializer { get; set; }
    }
    public class SnippetExpression : Expression
    {
        public SnippetExpression(string code) { SourceText = code; }
    }
    public class TypeReferenceExpression : Expression
    {
        public TypeReferenceExpression(string name) { Name = name; SourceText = name; }
    }

    public class Attribute : LanguageElement, IAttributeElement
    {
        public override LanguageElementType ElementType => LanguageElementType.Attribute;
        public ExpressionCollection Arguments { get; } = new ExpressionCollection();
        IExpressionCollection IAttributeElement.Arguments => Arguments;
        /// <summary>The attribute's class among the open documents, else null.</summary>
        public IElement GetDeclaration(bool b) =>
            Host.Solution.Descendants().OfType<TypeDeclaration>()
                .FirstOrDefault(t => t.Name == Name || t.Name == Name + "Attribute");
    }
    public class AttributeSection : LanguageElement
    {
        public override LanguageElementType ElementType => LanguageElementType.AttributeSection;
        public NodeList AttributeCollection => Nodes;
    }
    public class ElementList : LanguageElement { }
}
