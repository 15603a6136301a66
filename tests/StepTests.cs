/*
 * Each test runs one batch configuration over a temp folder through BatchTests.Run, then checks
 * the saved files, database rows or listener log. Edit covers the one-document case: it writes
 * doc.xml, runs the steps and reloads the result. Nested steps act on the nodes their parent step
 * hands on, so the assertions also show the order in which steps run and which nodes reach them.
 * The last test loads, saves and reloads a configuration without running it.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Marshal.XmlEditor.Engine;
using signal.DB.IEvent;
using Xunit;

namespace Marshal.Tests
{
    /// <summary>Each kind of step (E4 to E9) in a batch run, and a configuration's Save and Load.</summary>
    public class StepTests
    {
        /// <summary>Runs the operations on one file holding the XML; returns the folder and the file as saved.</summary>
        static Tuple<string, XElement> Edit(string xml, string operations, string settings = "")
        {
            // The configuration goes into a second temp folder, so the folder the run walks holds
            // only doc.xml.
            var root = Helpers.TempDir();
            var file = Helpers.Write(Path.Combine(root, "doc.xml"), xml);
            BatchTests.Run(root, BatchTests.Config(Helpers.TempDir(), operations, "", settings));
            return Tuple.Create(root, XElement.Load(file));
        }

        [Fact]
        public void SelectingStepsPassOnTheNodesTheyFind()
        {
            var doc = Edit("<doc><item n='1' kind='x'/><item n='22' kind='y'/><item n='3'/></doc>",
                "<FindNode xpath='item[@kind=\"x\"]'><AddNode nodeName='old' nodeType='attribute'/></FindNode>" +
                "<FindNodes xpath='item'><IfNode xpath='@kind' minOccurances='1' maxOccurances='1'><AddNode nodeName='kinded' nodeType='attribute'/></IfNode></FindNodes>" +
                "<FindNodes xpath='item/@n'><IfValue regex='^\\d$' matches='True'><SetConstant constantValue='one-{0}'/></IfValue></FindNodes>" +
                "<FindNodes xpath='item/@n'><IfValue regex='^one' matches='False'><SetConstant constantValue='two-{0}'/></IfValue></FindNodes>" +
                "<IfNode xpath='missing' minOccurances='0' maxOccurances='0'><AddNode nodeName='noMissing' nodeType='element'/></IfNode>" +
                "<IfNode xpath='item' minOccurances='4' maxOccurances='*'><AddNode nodeName='many' nodeType='element'/></IfNode>").Item2;

            // Traced per item: only the first has kind x, so only it gets old. The first two each
            // have one @kind and get kinded. The n values 1 and 3 match ^\d$ and become one-1 and
            // one-3. The value 22 doesn't match, and in the second pass it fails ^one, so it
            // becomes two-22. No missing node exists, so noMissing is added; three items fall
            // short of four, so many is not.
            var items = doc.Elements("item").ToList();
            Assert.Equal(new[] { "one-1", "two-22", "one-3" }, items.Select(i => (string)i.Attribute("n")));
            Assert.Equal(new[] { true, false, false }, items.Select(i => i.Attribute("old") != null));
            Assert.Equal(new[] { true, true, false }, items.Select(i => i.Attribute("kinded") != null));
            Assert.Single(doc.Elements("noMissing"));
            Assert.Empty(doc.Elements("many"));
        }

        [Fact]
        public void EditingStepsChangeTheDocument()
        {
            var doc = Edit("<doc xmlns='urn:d'><code>AB-123</code><title>T</title><drop/><target>t</target><keep a='1' b='2'/></doc>",
                "<FindNodes xpath='d:code'><SetRegex regex='-(\\d+)' group='1'/></FindNodes>" +
                "<FindNodes xpath='d:target'><SetXPath xpath='../d:title' format='{1}[{0}]'/></FindNodes>" +
                "<FindNodes xpath='d:keep/@b'><SetXPath xpath='../@a'/></FindNodes>" +
                "<FindNodes xpath='d:title'><SetConstant constantValue='x{0}'/></FindNodes>" +
                "<FindNodes xpath='d:drop | d:keep/@a'><DeleteNode/></FindNodes>" +
                "<AddNode nodeName='added' nodeType='element'><AddNode nodeName='flag' nodeType='attribute'><SetConstant constantValue='on'/></AddNode></AddNode>",
                "<Namespaces><PrefixUriPair prefix='d' uri='urn:d'/></Namespaces>").Item2;

            // SetRegex keeps group 1 of -(\d+), so AB-123 becomes 123. In the format {1}[{0}], {1}
            // is the node's own value t and {0} is the XPath result T. Target reads title before
            // SetConstant turns it into xT, and @b copies @a before DeleteNode removes @a, so the
            // order of the steps matters.
            XNamespace d = "urn:d";
            Assert.Equal("123", (string)doc.Element(d + "code"));
            Assert.Equal("t[T]", (string)doc.Element(d + "target"));
            Assert.Equal("xT", (string)doc.Element(d + "title"));
            Assert.Null(doc.Element(d + "drop"));
            Assert.Equal("<keep b=\"1\" xmlns=\"urn:d\" />", doc.Element(d + "keep").ToString());
            // AddNode with nested steps creates the element, then the attribute on it, which
            // SetConstant fills.
            Assert.Equal("on", (string)doc.Element(d + "added").Attribute("flag"));
        }

        [Fact]
        public void CheckingStepsThatPassHandOnTheirNodes()
        {
            var doc = Edit("<doc><a>1</a><a>2</a></doc>",
                "<RequireNode xpath='a' minOccurances='1' maxOccurances='*' message='none'>" +
                "<RequireValue regex='^\\d+$' message='{1}'><SetConstant constantValue='ok{0}'/></RequireValue></RequireNode>").Item2;

            // Both checks pass for every a, so their nested SetConstant runs on each node: 1 and 2
            // become ok1 and ok2.
            Assert.Equal(new[] { "ok1", "ok2" }, doc.Elements("a").Select(a => (string)a));
        }

        [Fact]
        public void DatabaseStepRunsOneStatementPerNode()
        {
            // The name holds a character outside the Basic Multilingual Plane, so the count and
            // upper checks below depend on it passing intact through the ODBC parameters.
            var name = "db-\U0001F600-" + Guid.NewGuid().ToString("N");
            var db = "api='ODBC' connection='" + Helpers.ConnectionString + "' ";
            var doc = Edit("<doc><person id='7'><name>" + name + "</name></person><person id='8'><name>" + name + "</name></person></doc>",
                "<FindNodes xpath='person'>" +
                "<Database " + db + "statement='INSERT INTO \"t_signal_u_Event\"(\"c_u_Name\") VALUES(?)' input0='name'/>" +
                "<Database " + db + "statement='SELECT count(*) FROM \"t_signal_u_Event\" WHERE \"c_u_Name\" = ?' input0='name' result='count' resultType='Attribute'/>" +
                "<Database " + db + "statement='SELECT upper(?) AS \"Upper Name\", ? AS \"id\", ? AS \"none\"' input0='name' input1='@id' input2='missing' result='row' resultType='Element'/>" +
                "</FindNodes>").Item2;

            // One INSERT ran per person node, giving two rows with this name.
            Assert.Equal(2, new IEvent(Helpers.ConnectionString).ListEventByName(null, name).Length);
            var people = doc.Elements("person").ToList();
            // Counts of 1 then 2 show that all three statements run for the first person before
            // the second person's INSERT.
            Assert.Equal(new[] { "1", "2" }, people.Select(p => (string)p.Attribute("count")));
            var row = people[1].Element("row");
            // A column name becomes an attribute name with its space replaced by an underscore.
            // The input that selects nothing yields an empty none attribute.
            Assert.Equal(name.ToUpperInvariant(), (string)row.Attribute("Upper_Name"));
            Assert.Equal("8", (string)row.Attribute("id"));
            Assert.Equal("", (string)row.Attribute("none"));
        }

        [Fact]
        public void GeneratePdfaRecordsTheConvertedFile()
        {
            // The converter is an executable kept in the repository's stubs folder, found through
            // RepoRoot.
            var converter = Path.Combine(Helpers.RepoRoot, "stubs", "pdfa-converter");
            var root = Helpers.TempDir();
            Helpers.Write(Path.Combine(root, "report.doc"), "text");
            // report.pdf already exists, so the output for report.doc has to be named report1.pdf
            // instead.
            Helpers.Write(Path.Combine(root, "report.pdf"), "an older pdf");
            Helpers.Write(Path.Combine(root, "sheet.xls"), "cells");
            Helpers.Write(Path.Combine(root, "memo.DOCX"), "memo");
            var file = Helpers.Write(Path.Combine(root, "doc.xml"), "<doc><file href='report.doc'/><file href='sheet.xls'/><file href='memo.DOCX'/><stamp>Case 42</stamp></doc>");

            BatchTests.Run(root, BatchTests.Config(Helpers.TempDir(),
                "<FindNodes xpath='file/@href'><GeneratePDFA executable='" + converter + "' stamp='../../stamp' fileTypes='.doc, docx' position='AsSibling'/></FindNodes>"));

            // sheet.xls matches no entry of fileTypes, which mixes .doc with docx, written without
            // a dot and after a space; memo.DOCX matches despite its case. That gives two pdfa
            // elements, which AsSibling places under doc beside the file elements.
            var pdfas = XElement.Load(file).Elements("pdfa").ToList();
            var pdfa = pdfas[0];
            XNamespace xlink = "http://www.w3.org/1999/xlink";
            var pdf = Path.Combine(root, "report1.pdf");
            Assert.Equal(new[] { "./report1.pdf", "./memo.pdf" }, pdfas.Select(p => (string)p.Attribute(xlink + "href")));
            Assert.Equal("report1.pdf", (string)pdfa.Attribute(xlink + "title"));
            // Size is the byte length of the produced file and MD5Hash its digest as uppercase hex
            // without dashes.
            Assert.Equal(new FileInfo(pdf).Length.ToString(), (string)pdfa.Attribute("Size"));
            Assert.Equal(BitConverter.ToString(MD5.Create().ComputeHash(File.ReadAllBytes(pdf))).Replace("-", ""), (string)pdfa.Attribute("MD5Hash"));
            var text = File.ReadAllText(pdf);
            Assert.StartsWith("%PDF-", text);
            // The stamp XPath ../../stamp climbs from the href attribute to file, then to doc, and
            // selects its stamp child; the produced text carries that stamp and the source file's
            // name.
            Assert.Contains("(Case 42)", text);
            Assert.Contains("(report.doc)", text);
        }

        [Fact]
        public void PluginStepAndListenerAreCalledWithTheirClientData()
        {
            // The plug-in and listener classes are in this test assembly, so its own location
            // serves as assemblyFile.
            var plugin = typeof(StampPlugin).Assembly.Location;
            var root = Helpers.TempDir();
            var one = Helpers.Write(Path.Combine(root, "one.xml"), "<doc><a/></doc>");
            var skip = Helpers.Write(Path.Combine(root, "skip.xml"), "<doc><a/></doc>");
            Helpers.Write(Path.Combine(root, "sub", "two.xml"), "<doc/>");
            var log = Path.Combine(Helpers.TempDir(), "listener.log");

            BatchTests.Run(root, BatchTests.Config(Helpers.TempDir(),
                "<FindNodes xpath='a'><CustomCode assemblyFile='" + plugin + "' className='Marshal.Tests.StampPlugin' clientData='seen'>" +
                "<AddNode nodeName='fromChild' nodeType='attribute'/></CustomCode></FindNodes>", "",
                "<Listener assemblyFile='" + plugin + "' className='Marshal.Tests.LogListener' clientData='" + log + "'/>"));

            // The plug-in writes clientData and the file name into stamp. The nested AddNode acts
            // on the child it put in the extra list, not on a.
            Assert.Equal("<doc><a stamp=\"seen:one.xml\"><child fromChild=\"\" /></a></doc>", XElement.Load(one).ToString(SaveOptions.DisableFormatting));
            // skip.xml, which the listener opts out of, keeps its exact text, not even
            // reformatted.
            Assert.Equal("<doc><a/></doc>", File.ReadAllText(skip));
            var dir = Path.GetFileName(root);
            // The calls nest: Enter for the root, then Begin and End for each file in it except
            // the opted-out one. Enter and Exit for sub surround two.xml, which is visited though
            // it has no a.
            Assert.Equal(new[] { "Enter " + dir, "Begin one.xml", "End one.xml", "Enter sub", "Begin two.xml", "End two.xml", "Exit sub", "Exit " + dir },
                File.ReadAllLines(log));
        }

        [Fact]
        public void SaveThenLoadKeepsSettingsAndOperations()
        {
            var dir = Helpers.TempDir();
            var first = new Configuration();
            first.Load(BatchTests.Config(dir,
                "<FindNodes xpath='a'><IfNode xpath='b' minOccurances='0' maxOccurances='0'><AddNode nodeName='b' nodeType='attribute'/></IfNode>" +
                "<IfValue regex='x' matches='False'/><RequireNode xpath='c' minOccurances='2' message='m'/><RequireValue regex='y' message='n'/>" +
                "<SetConstant constantValue='k'/><SetRegex regex='(z)' group='1'/><SetXPath xpath='../d' format='{1}{0}'/><DeleteNode/>" +
                "<Database api='odbc' connection='c' statement='s' input0='p' input1='q' result='r' resultType='attribute'/>" +
                "<GeneratePDFA executable='e' stamp='s' stampSettings='StampY=top' fileTypes='doc' result='pdf' position='AsChild'/>" +
                "<CustomCode assemblyFile='f.dll' className='C' clientData='d'/></FindNodes>",
                "pattern='*.x.xml' aipOnly='True' flat='True' documentNamespace='urn:n'",
                "<Namespaces><PrefixUriPair prefix='p' uri='urn:p'/></Namespaces><Listener assemblyFile='l.dll' className='L' clientData='cd'/>"));

            // The second configuration is loaded from the first one's save and saved again. Equal
            // texts show that Save writes everything Load reads back, without needing to match the
            // hand-written input.
            var saved = Path.Combine(dir, "saved.xml");
            first.Save(saved);
            var second = new Configuration();
            second.Load(saved);
            second.Save(Path.Combine(dir, "again.xml"));

            Assert.Equal(File.ReadAllText(saved), File.ReadAllText(Path.Combine(dir, "again.xml")));
            Assert.Equal(new object[] { "*.x.xml", true, true, "urn:n", "urn:p", "L", "cd" },
                new object[] { second.Pattern, second.aipOnly, second.Flat, second.DocumentNamespace, second.Namespaces.PrefixNS["p"], second.customListener.ClassName, second.customListener.ClientData });
            // ToString gives each direct sub-operation a short label: IfNode with 0..0 reads as
            // doesn't exist, and minOccurances 2 with no maximum reads 2..N. The AddNode nested in
            // IfNode is not listed.
            Assert.Equal(new[] { "IfNode doesn't exist b", "IfValue doesn't match x", "RequireNode 2..N c", "RequireValue y", "SetConstant k",
                "SetRegex (z)", "SetXPath ../d", "DeleteNode", "Database s", "Generate pdf for doc", "CustomCode C" },
                second.RootOperations.Single().SubOperations.Select(o => o.ToString()));
        }
    }
}
