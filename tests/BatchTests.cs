/*
 * Drives the editor's batch mode in two ways. Helpers.Start launches Marshal.XmlEditor.exe and
 * returns its exit code in Item1 and its output in Item2, while Run calls CommandLine and Traverse
 * in-process. Config writes a configuration file from the given operations, root attributes and
 * settings. EditA rewrites every a element, and Edited finds the files it changed by looking for
 * ">v1<". Tree builds identical input for each traversal setting, so the settings can be compared
 * file by file.
 */
using System;
using System.IO;
using System.Linq;
using Marshal.XmlEditor;
using Marshal.XmlEditor.Engine;
using Xunit;

namespace Marshal.Tests
{
    /// <summary>The editor's batch runs (E1, E2, E3, E6) and the traversal settings they rest on.</summary>
    public class BatchTests
    {
        /// <summary>
        /// attributes go inside the Configuration start tag and settings go before Operations; both
        /// default to empty. Returns the path that Helpers.Write gives back.
        /// </summary>
        public static string Config(string dir, string operations, string attributes = "", string settings = "")
        {
            return Helpers.Write(Path.Combine(dir, "config.xml"),
                "<Configuration xmlns='http://selvoro.com/Marshal.XmlEditor/Configuration' " + attributes + ">" + settings +
                "<Operations>" + operations + "</Operations></Configuration>");
        }

        /// <summary>A batch run as Program.Main joins CommandLine and Traverse.</summary>
        public static void Run(string root, string config)
        {
            var commandLine = new CommandLine(new[] { root, config });
            // The folder and configuration go through CommandLine just as two command-line
            // arguments would.
            new Traverse(commandLine.Configuration).Run(new DirectoryInfo(commandLine.RootDirectory), null);
        }

        /// <summary>
        /// The assertions show {0} is filled from the matched node's old text: an a holding 1
        /// becomes v1, and one holding 2 becomes v2.
        /// </summary>
        const string EditA = "<FindNodes xpath='a'><SetConstant constantValue='v{0}'/></FindNodes>";

        /// <summary>A folder "case" with case.xml, other.xml (in namespace urn:n), sub/sub.xml and sub/x.xml, each holding an a.</summary>
        static string Tree()
        {
            var root = Path.Combine(Helpers.TempDir(), "case");
            foreach (var file in new[] { "case.xml", "sub/sub.xml", "sub/x.xml" })
                Helpers.Write(Path.Combine(root, file), "<doc><a>1</a></doc>");
            // The root of other.xml is in urn:n, but its a is reset to no namespace, so the
            // unprefixed xpath 'a' in EditA still matches it.
            Helpers.Write(Path.Combine(root, "other.xml"), "<doc xmlns='urn:n'><a xmlns=''>1</a></doc>");
            return root;
        }

        static string[] Edited(string root)
        {
            // Returns the paths, relative to root and sorted, of the files that contain >v1<.
            // Every Tree file starts at 1, so any edited file holds v1.
            return Directory.GetFiles(root, "*.xml", SearchOption.AllDirectories)
                .Where(f => File.ReadAllText(f).Contains(">v1<"))
                .Select(f => f.Substring(root.Length + 1)).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void BatchRunEditsMatchingFilesAndSavesThoseThatChanged()
        {
            var root = Helpers.TempDir();
            Helpers.Write(Path.Combine(root, "one.xml"), "<doc><a>1</a></doc>");
            Helpers.Write(Path.Combine(root, "sub", "two.xml"), "<doc><a>2</a></doc>");
            // The whitespace is compared exactly, which shows that a file with no a is not
            // rewritten.
            var untouched = Helpers.Write(Path.Combine(root, "none.xml"), "<doc>  <b/></doc>");
            // The .txt file holds an a too, yet must stay unchanged, so files are chosen by name
            // before their content is edited.
            Helpers.Write(Path.Combine(root, "note.txt"), "<doc><a>3</a></doc>");

            var result = Helpers.Start("Marshal.XmlEditor.exe", root, Config(Helpers.TempDir(), EditA));

            // Exit code 0 means the run ended without a failure.
            Assert.Equal(0, result.Item1);
            Assert.Contains("<a>v1</a>", File.ReadAllText(Path.Combine(root, "one.xml")));
            Assert.Contains("<a>v2</a>", File.ReadAllText(Path.Combine(root, "sub", "two.xml")));
            Assert.Equal("<doc>  <b/></doc>", File.ReadAllText(untouched));
            Assert.Equal("<doc><a>3</a></doc>", File.ReadAllText(Path.Combine(root, "note.txt")));
        }

        [Fact]
        public void BatchRunWithSixArgumentsTakesTheSecondAndTheSixth()
        {
            var root = Helpers.TempDir();
            Helpers.Write(Path.Combine(root, "one.xml"), "<doc><a>1</a></doc>");

            // With six arguments only the second (the folder) and the sixth (the configuration)
            // are used; job, x, y and z are ignored.
            var result = Helpers.Start("Marshal.XmlEditor.exe", "job", root, "x", "y", "z", Config(Helpers.TempDir(), EditA));

            Assert.Equal(0, result.Item1);
            Assert.Contains("<a>v1</a>", File.ReadAllText(Path.Combine(root, "one.xml")));
        }

        [Fact]
        public void AMissingFolderOrConfigurationEndsWithExitCode1()
        {
            var dir = Helpers.TempDir();
            var config = Config(dir, EditA);

            // Each missing path on its own ends the run with exit code 1 and its own message in
            // the captured output.
            var noRoot = Helpers.Start("Marshal.XmlEditor.exe", Path.Combine(dir, "missing"), config);
            var noConfig = Helpers.Start("Marshal.XmlEditor.exe", dir, Path.Combine(dir, "missing.xml"));

            Assert.Equal(1, noRoot.Item1);
            Assert.Contains("Root directory missing, nothing to process!", noRoot.Item2);
            Assert.Equal(1, noConfig.Item1);
            Assert.Contains("Configuration file not found!", noConfig.Item2);
        }

        [Fact]
        public void PatternAndConfiguredPrefixesSelectWhatIsEdited()
        {
            var root = Helpers.TempDir();
            var data = Helpers.Write(Path.Combine(root, "one.data.xml"), "<d:doc xmlns:d='urn:d'><d:a>1</d:a></d:doc>");
            var other = Helpers.Write(Path.Combine(root, "other.xml"), "<d:doc xmlns:d='urn:d'><d:a>1</d:a></d:doc>");
            // The Namespaces setting binds x to urn:d, so x:a matches d:a. The pattern attribute
            // limits the walk to *.data.xml, which leaves other.xml at 1.
            var config = Config(Helpers.TempDir(), "<FindNodes xpath='x:a'><SetConstant constantValue='v{0}'/></FindNodes>",
                "pattern='*.data.xml'", "<Namespaces><PrefixUriPair prefix='x' uri='urn:d'/></Namespaces>");

            Run(root, config);

            Assert.Contains(">v1<", File.ReadAllText(data));
            Assert.Contains(">1<", File.ReadAllText(other));
        }

        [Fact]
        public void TraversalSettingsLimitWhichFilesAreEdited()
        {
            var aip = Tree();
            // aipOnly edits case.xml and sub/sub.xml, the files named after their folder, and
            // skips other.xml and sub/x.xml.
            Run(aip, Config(Helpers.TempDir(), EditA, "aipOnly='True'"));
            Assert.Equal(new[] { "case.xml", "sub/sub.xml" }, Edited(aip));

            var flat = Tree();
            // flat stays in the root folder, so neither file under sub is edited.
            Run(flat, Config(Helpers.TempDir(), EditA, "flat='True'"));
            Assert.Equal(new[] { "case.xml", "other.xml" }, Edited(flat));

            var inNamespace = Tree();
            // documentNamespace keeps only files whose root element is in urn:n.
            Run(inNamespace, Config(Helpers.TempDir(), EditA, "documentNamespace='urn:n'"));
            Assert.Equal(new[] { "other.xml" }, Edited(inNamespace));

            // Ignore changes is set in the editor window, not in the file: the walk edits but saves nothing.
            var ignored = Tree();
            var configuration = new Configuration();
            configuration.Load(Config(Helpers.TempDir(), EditA));
            configuration.IgnoreChanges = true;
            // The cursor counts all four files as walked, yet none holds v1 on disk afterwards.
            var cursor = new Traverse(configuration).Run(new DirectoryInfo(ignored));
            Assert.Equal(4, cursor.Files);
            Assert.Empty(Edited(ignored));
        }

        [Fact]
        public void AFailedCheckStopsTheRunWithItsMessageAndLeavesTheFileUnsaved()
        {
            var root = Helpers.TempDir();
            var file = Helpers.Write(Path.Combine(root, "one.xml"), "<doc><a>1</a></doc>");
            // RequireNode runs after the FindNodes edit. No b exists, so the count of 0 falls
            // outside 1..2, and the message fills {0}..{3} with the xpath, the count, the minimum
            // and the maximum.
            var requireNode = Config(Helpers.TempDir(), EditA +
                "<RequireNode xpath='b' minOccurances='1' maxOccurances='2' message='{0} found {1} times, not {2}..{3}'/>");
            // RequireValue sees the value after SetConstant has run, v1, which fails ^\d+$; {1} is
            // the value and {0} the regex.
            var requireValue = Config(Helpers.TempDir(), EditA + "<FindNodes xpath='a'><RequireValue regex='^\\d+$' message='{1} is not {0}'/></FindNodes>");

            var nodeResult = Helpers.Start("Marshal.XmlEditor.exe", root, requireNode);
            Assert.Equal(1, nodeResult.Item1);
            Assert.Contains("b found 0 times, not 1..2", nodeResult.Item2);
            // The file still reads 1, so the edit made before the failing check was not saved.
            Assert.Equal("<doc><a>1</a></doc>", File.ReadAllText(file));

            var valueResult = Helpers.Start("Marshal.XmlEditor.exe", root, requireValue);
            Assert.Equal(1, valueResult.Item1);
            Assert.Contains("v1 is not ^\\d+$", valueResult.Item2);
            Assert.Equal("<doc><a>1</a></doc>", File.ReadAllText(file));
        }
    }
}
