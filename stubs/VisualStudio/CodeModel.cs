// Part of the Visual Studio stand-in: a project item (a C# file) and its code model - namespaces,
// classes, functions and attributes with the lines they span - read from the source with Roslyn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace VisualStudio
{
    internal class ProjectItemModel
    {
        private readonly ProjectModel _project;
        private readonly List<CodeElementModel> _codeElements;

        public ProjectItemModel(ProjectModel project, string fileName)
        {
            _project = project;
            Name = Path.GetFileName(fileName);
            Proxy = Duck.As<ProjectItem>(this);
            SyntaxNode root = CSharpSyntaxTree.ParseText(File.ReadAllText(fileName)).GetRoot();
            _codeElements = CodeElementModel.Read(root.ChildNodes(), null, string.Empty, Proxy);
        }

        public ProjectItem Proxy { get; private set; }

        public string Name { get; private set; }

        public Project ContainingProject
        {
            get { return _project.Proxy; }
        }

        public ProjectItems ProjectItems
        {
            get { return null; }
        }

        public ProjectItemModel FileCodeModel
        {
            get { return this; }
        }

        public IEnumerable<CodeElement> CodeElements
        {
            get { return _codeElements.Select(element => element.Proxy).ToList(); }
        }

        /// <summary>The innermost element of that kind around a line, or null.</summary>
        public CodeElement FindElement(int line, vsCMElement kind)
        {
            return _codeElements.SelectMany(element => element.DescendantsAndSelf())
                .Where(element => element.Kind == kind && element.StartLine <= line && line <= element.EndLine)
                .OrderBy(element => element.EndLine - element.StartLine)
                .Select(element => element.Proxy)
                .FirstOrDefault();
        }
    }

    internal class CodeElementModel
    {
        private readonly List<CodeElementModel> _children = new List<CodeElementModel>();
        private readonly List<CodeElementModel> _attributes = new List<CodeElementModel>();

        private CodeElementModel(vsCMElement kind, string name, string fullName, SyntaxNode node, object parent, ProjectItem projectItem)
        {
            Kind = kind;
            Name = name;
            FullName = fullName;
            Parent = parent;
            ProjectItem = projectItem;
            var lines = node.GetLocation().GetLineSpan();
            StartLine = lines.StartLinePosition.Line + 1;
            EndLine = lines.EndLinePosition.Line + 1;
            Proxy = (CodeElement)Duck.As(typeof(CodeElement), this, InterfacesOf(kind));
        }

        public CodeElement Proxy { get; private set; }

        public vsCMElement Kind { get; private set; }

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public object Parent { get; private set; }

        public ProjectItem ProjectItem { get; private set; }

        public int StartLine { get; private set; }

        public int EndLine { get; private set; }

        public IEnumerable<CodeElement> Children
        {
            get { return _children.Select(child => child.Proxy).ToList(); }
        }

        public IEnumerable<CodeElement> Members
        {
            get { return Children; }
        }

        public IEnumerable<CodeElement> Attributes
        {
            get { return _attributes.Select(attribute => attribute.Proxy).ToList(); }
        }

        public IEnumerable<CodeElementModel> DescendantsAndSelf()
        {
            return new[] { this }.Concat(_children.SelectMany(child => child.DescendantsAndSelf()));
        }

        public static List<CodeElementModel> Read(IEnumerable<SyntaxNode> nodes, CodeElementModel parent, string scope, ProjectItem projectItem)
        {
            var elements = new List<CodeElementModel>();
            foreach (var node in nodes)
            {
                var element = Create(node, parent, scope, projectItem);
                if (element != null)
                    elements.Add(element);
            }
            return elements;
        }

        private static CodeElementModel Create(SyntaxNode node, CodeElementModel parent, string scope, ProjectItem projectItem)
        {
            object parentProxy = parent == null ? null : parent.Proxy;
            var ns = node as BaseNamespaceDeclarationSyntax;
            if (ns != null)
            {
                string fullName = Qualify(scope, ns.Name.ToString());
                var element = new CodeElementModel(vsCMElement.vsCMElementNamespace, ns.Name.ToString(), fullName, node, parentProxy, projectItem);
                element._children.AddRange(Read(ns.Members, element, fullName, projectItem));
                return element;
            }

            var type = node as TypeDeclarationSyntax;
            if (type != null)
            {
                string fullName = Qualify(scope, type.Identifier.Text);
                // Structs, interfaces and records all get the class kind, while Visual Studio
                // reports structs and interfaces as vsCMElementStruct and vsCMElementInterface.
                var element = new CodeElementModel(vsCMElement.vsCMElementClass, type.Identifier.Text, fullName, node, parentProxy, projectItem);
                element._attributes.AddRange(ReadAttributes(type.AttributeLists, element, projectItem));
                element._children.AddRange(Read(type.Members, element, fullName, projectItem));
                return element;
            }

            var method = node as BaseMethodDeclarationSyntax;
            if (method != null && parent != null)
            {
                string name = method is ConstructorDeclarationSyntax ? parent.Name : (method as MethodDeclarationSyntax)?.Identifier.Text;
                // Operators, conversion operators and destructors get no name and are left out,
                // while Visual Studio's code model lists them as functions.
                if (name == null)
                    return null;
                var element = new CodeElementModel(vsCMElement.vsCMElementFunction, name, Qualify(scope, name), node, parentProxy, projectItem);
                element._attributes.AddRange(ReadAttributes(method.AttributeLists, element, projectItem));
                return element;
            }
            // Properties, fields, events, enums and delegates give no element, while Visual
            // Studio's code model lists them too, so Children and Members hold only namespaces,
            // types and methods.
            return null;
        }

        private static IEnumerable<CodeElementModel> ReadAttributes(SyntaxList<AttributeListSyntax> lists, CodeElementModel parent, ProjectItem projectItem)
        {
            // FullName is the attribute's name as written, such as Test, while Visual Studio gives
            // the full name of the attribute type it resolves to.
            return lists.SelectMany(list => list.Attributes)
                .Select(attribute => new CodeElementModel(vsCMElement.vsCMElementAttribute, attribute.Name.ToString(), attribute.Name.ToString(), attribute, parent.Proxy, projectItem))
                .ToList();
        }

        private static string Qualify(string scope, string name)
        {
            return string.IsNullOrEmpty(scope) ? name : scope + "." + name;
        }

        private static Type[] InterfacesOf(vsCMElement kind)
        {
            switch (kind)
            {
                case vsCMElement.vsCMElementNamespace:
                    return new[] { typeof(CodeElement2), typeof(CodeNamespace) };
                case vsCMElement.vsCMElementClass:
                    return new[] { typeof(CodeElement2), typeof(CodeClass) };
                case vsCMElement.vsCMElementFunction:
                    return new[] { typeof(CodeElement2), typeof(CodeFunction) };
                default:
                    return new[] { typeof(CodeAttribute) };
            }
        }
    }

    /// <summary>The document open in the editor.</summary>
    internal class DocumentModel
    {
        public DocumentModel(ProjectItemModel item)
        {
            Name = item.Name;
            ProjectItem = item.Proxy;
        }

        public string Name { get; private set; }

        public ProjectItem ProjectItem { get; private set; }
    }

    /// <summary>A point in a document, at the start of a line.</summary>
    internal class TextPointModel
    {
        private readonly ProjectItemModel _item;

        public TextPointModel(ProjectItemModel item, int line)
        {
            _item = item;
            Line = line;
        }

        public int Line { get; private set; }

        public CodeElement get_CodeElement(vsCMElement scope)
        {
            return _item.FindElement(Line, scope);
        }
    }
}
