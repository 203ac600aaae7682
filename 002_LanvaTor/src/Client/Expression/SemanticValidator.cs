/*
 * Decides whether a script may run by walking every syntax node of its compilation and resolving
 * calls, member accesses and object creations to symbols. A small list of bare identifiers and any
 * typeof expression fail at once. Resolved symbols are judged by their containing class and
 * namespace. Exact namespace lists are checked before prefix lists, and within each pair the block
 * list comes before the allow list. Anything that no allow list matches is refused.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Scripting;
using System;
using System.Collections.Generic;

namespace LanvaTor.Client.Expression
{
    public class SemanticValidator
    {
        /// <summary>
        /// Compared with each node's full text, so only a node whose entire text is one of these
        /// names fails, such as the identifier inside a GetType() call.
        /// </summary>
        public HashSet<string> BlacklistedIdentifiers { get; } = new HashSet<string> { "GetType", "DllImport" };

        /// <summary>
        /// Matched against both the simple name and the full display name of the symbol's
        /// containing type.
        /// </summary>
        public HashSet<string> BlacklistedClasses { get; } = new HashSet<string>
        {
            "Activator",
            "AppDomain",
            "_AppDomain",
            "AppDomainManager",
            "Assembly",
            "Environment",
            "Type",
            "Application",
            "WWW"
        };

        public HashSet<string> BlacklistedNamespaces { get; } = new HashSet<string>
        {
            "AssetBundleBrowser",
            "LanvaTor.EditorTools",
            "LanvaTor.Utility.Restricted",
            "LanvaTor.Client.Builder",
            "LanvaTor.Client.Expression",
            "LanvaTor.Client.CEF"
        };

        public HashSet<string> WhitelistedNamespaces { get; } = new HashSet<string>
        {
            "System",
            "System.Timers",
            "UnityEngine",
            "UnityEngine.UI",
            "UnityEngine.AI",
        };

        /// <summary>
        /// Checked before the allow prefixes, so LanvaTor.Server.Foo is refused even though it also
        /// starts with LanvaTor.
        /// </summary>
        public string[] BlacklistedPrefixes { get; } =
        {
            "LanvaTor.Server"
        };

        /// <summary>
        /// Ordinal StartsWith with no dot check: System.Collections also admits
        /// System.Collections.Generic.
        /// </summary>
        public string[] WhitelistedPrefixes { get; } = {
            "LanvaTor",
            "System.Collections",
            "System.Linq",
            "System.Text",
            "Newtonsoft"
        };

        public bool Validate(Script script)
        {
            var compilation = script.GetCompilation();

            foreach (SyntaxTree syntaxTree in compilation.SyntaxTrees)
            {
                var semanticModel = compilation.GetSemanticModel(syntaxTree);

                foreach (SyntaxNode node in syntaxTree.GetRoot().DescendantNodes())
                {
                    if (BlacklistedIdentifiers.Contains(node.ToString()))
                    {
                        return false;
                    }
                    if (node is TypeOfExpressionSyntax)
                    {
                        return false;
                    }

                    // Calls always go through the full symbol check. Member accesses can be
                    // exempted by ValidateMember.
                    if (node is InvocationExpressionSyntax method
                        && !ValidateMethod(method, semanticModel))
                    {
                        return false;
                    }

                    // An object creation resolves to its constructor, which is a Method symbol and
                    // is therefore judged against the lists.
                    if ((node is MemberAccessExpressionSyntax || node is ObjectCreationExpressionSyntax)
                        && !ValidateMember(node, semanticModel))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool ValidateMethod(InvocationExpressionSyntax method, SemanticModel semanticModel)
        {
            ISymbol symbol = semanticModel.GetSymbolInfo(method).Symbol;

            // A call that binds to no single symbol, whether unresolved or ambiguous, is refused.
            if (symbol == null)
            {
                return false;
            }

            return ValidateSymbol(symbol);
        }

        private bool ValidateMember(SyntaxNode node, SemanticModel semanticModel)
        {
            ISymbol symbol = semanticModel.GetSymbolInfo(node).Symbol;

            if (symbol == null)
            {
                return false;
            }

            // Only methods, properties, fields and events are judged; a member access naming a
            // namespace or type passes here.
            switch (symbol.Kind)
            {
                case SymbolKind.Method:
                case SymbolKind.Property:
                case SymbolKind.Field:
                case SymbolKind.Event:
                    break;
                default:
                    return true;
            }

            if (symbol.ContainingType == null || symbol.ContainingType.IsAnonymousType)
            {
                return true;
            }

            // Members declared in source, which means in the script itself, pass. Only members
            // from referenced assemblies reach the lists.
            foreach (var location in symbol.Locations)
            {
                if (location.IsInSource)
                {
                    return true;
                }
            }

            return ValidateSymbol(symbol);
        }

        private bool ValidateSymbol(ISymbol symbol)
        {
            if (symbol.IsExtern)
            {
                return false;
            }

            // OriginalDefinition removes generic arguments, so List<int>.Add is judged as
            // List<T>.Add in System.Collections.Generic.
            ISymbol originalDefinition = symbol.OriginalDefinition;

            if (originalDefinition.ContainingType == null
                || BlacklistedClasses.Contains(originalDefinition.ContainingType.Name)
                || BlacklistedClasses.Contains(originalDefinition.ContainingType.ToString()))
            {
                return false;
            }

            string @namespace = originalDefinition.ContainingNamespace.ToString();
            if (BlacklistedNamespaces.Contains(@namespace))
            {
                return false;
            }

            if (WhitelistedNamespaces.Contains(@namespace))
            {
                return true;
            }

            foreach (var prefix in BlacklistedPrefixes)
            {
                if (@namespace.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return false;
                }
            }

            foreach (var prefix in WhitelistedPrefixes)
            {
                if (@namespace.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            // Namespaces matched by no list are refused, so anything not explicitly allowed is
            // denied.
            return false;
        }
    }
}
