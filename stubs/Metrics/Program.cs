// Stand-in for Visual Studio's code metrics power tool, Metrics.exe: writes to /out: an XML report
// naming each assembly given with /f: and the namespaces, types and members it holds, read from
// the assembly's metadata. It computes no metrics.
//
//   Metrics.exe /f:<assembly>... /out:<report.xml> [/gac] ...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Xml.Linq;

namespace Metrics
{
    /// <summary>
    /// Collects the /f: and /out: values and opens each assembly's PE metadata. It groups the types
    /// whose names don't start with "&lt;" by namespace and lists their method, property and field
    /// names. The result is saved as one report, and a missing assembly returns 1 before anything
    /// is written.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Every argument other than /f: and /out:, /gac among them, is ignored here, whereas
            // Metrics.exe uses /gac to search the global assembly cache for references.
            List<string> assemblies = ValuesOf(args, "/f:");
            string output = ValuesOf(args, "/out:").LastOrDefault();
            if (assemblies.Count == 0 || output == null)
            {
                Console.Error.WriteLine("usage: Metrics.exe /f:<assembly>... /out:<report.xml>");
                return 1;
            }

            var targets = new XElement("Targets");
            foreach (string assembly in assemblies)
            {
                if (!File.Exists(assembly))
                {
                    Console.Error.WriteLine("Metrics: cannot find " + assembly);
                    return 1;
                }
                targets.Add(CreateTarget(assembly));
            }
            new XDocument(new XElement("CodeMetricsReport", new XAttribute("Version", "1.0"), targets)).Save(output);
            Console.WriteLine("Metrics: report written to " + output);
            return 0;
        }

        private static List<string> ValuesOf(string[] args, string option)
        {
            return args.Where(arg => arg.StartsWith(option, StringComparison.OrdinalIgnoreCase))
                       .Select(arg => arg.Substring(option.Length).Trim('"'))
                       .ToList();
        }

        private static XElement CreateTarget(string assembly)
        {
            using (var stream = File.OpenRead(assembly))
            using (var peReader = new PEReader(stream))
            {
                MetadataReader metadata = peReader.GetMetadataReader();
                var namespaces = metadata.TypeDefinitions
                    .Select(handle => metadata.GetTypeDefinition(handle))
                    .Where(type => !metadata.GetString(type.Name).StartsWith("<"))
                    .GroupBy(type => metadata.GetString(type.Namespace))
                    .Select(group => new XElement("Namespace", new XAttribute("Name", group.Key),
                                                  new XElement("Types", group.Select(type => CreateType(metadata, type)))));
                return new XElement("Target", new XAttribute("Name", Path.GetFullPath(assembly)),
                                    new XElement("Modules",
                                                 new XElement("Module", new XAttribute("Name", Path.GetFileName(assembly)),
                                                              new XElement("Namespaces", namespaces))));
            }
        }

        private static XElement CreateType(MetadataReader metadata, TypeDefinition type)
        {
            var members = type.GetMethods().Select(handle => metadata.GetString(metadata.GetMethodDefinition(handle).Name))
                .Concat(type.GetProperties().Select(handle => metadata.GetString(metadata.GetPropertyDefinition(handle).Name)))
                .Concat(type.GetFields().Select(handle => metadata.GetString(metadata.GetFieldDefinition(handle).Name)))
                .Where(name => !name.StartsWith("<"));
            return new XElement("Type", new XAttribute("Name", metadata.GetString(type.Name)),
                                new XElement("Members", members.Select(name => new XElement("Member", new XAttribute("Name", name)))));
        }
    }
}
