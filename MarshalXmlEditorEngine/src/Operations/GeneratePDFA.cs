/*
 * For a node whose text names a file with one of the configured extensions, runs an external
 * converter on that file in the XML document's folder and waits for a PDF to appear. It then
 * records the PDF in a new element, placed as a child or a sibling of the original element. That
 * element gets href, title, size and MD5 attributes, and any of them is skipped when its attribute
 * name is blank. The constructor looks for the converter executable under the Program Files
 * folders. Load and Save keep every setting as attributes.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Marshal.XmlEditor.Engine.Operations
{
    public class GeneratePDFA : Operation
    {
        /// <summary>
        /// Namespace given to the href and title attributes when their configured names start with
        /// "xlink:".
        /// </summary>
        public static string xlinkNamespaceUri = "http://www.w3.org/1999/xlink";

        #region Public data members

        /// <summary>
        /// AsSibling is the first value, so it is the default for _elementPosition and the fallback
        /// when Load can't parse a position.
        /// </summary>
        public enum PositionOfCopy
        {
            AsSibling,
            AsChild,
        }

        protected string _executable;

        [Category("GeneratePDFA")]
        [Description("Path to the Marshal OAIS PDFA application.")]
        [DisplayName("Application")]
        public string Executable
        {
            get { return _executable; }
            set { _executable = value; }
        }

        protected string _stampXPath;

        [Category("GeneratePDFA")]
        [DisplayName("Stamp xpath")]
        [Description("XPath for extracting a message used to stamp the PDFA. Leave empty to avoid stamping.")]
        public string StampXPath
        {
            get { return _stampXPath; }
            set { _stampXPath = value; }
        }

        protected string _stampClientData;

        [Description("Further settings passed to Marshal OAIS PDFA. Use these to position the stamp or change the stamp font etc. For instance, StampRotate=0 StampY=top StampColor=#0000FF will create a blue stamp at the top. Leave empty to use defaults!")]
        [DisplayName("Stamp settings")]
        [Category("GeneratePDFA")]
        public string StampClientData
        {
            get { return _stampClientData; }
            set { _stampClientData = value; }
        }

        protected string _fileTypes;

        [Category("GeneratePDFA")]
        [Description("Comma separated list of file extensions. For instance, doc, docx, xls, xlsx. This field is MANDATORY!")]
        [DisplayName("File types")]
        public string FileTypes
        {
            get { return _fileTypes; }
            set { _fileTypes = value; }
        }

        protected PositionOfCopy _elementPosition;

        [Description("How to position the new PDFA element in relation to the original file element within the XML file.")]
        [Category("GeneratePDFA")]
        [DisplayName("Element position")]
        public PositionOfCopy ElementPosition
        {
            get { return _elementPosition; }
            set { _elementPosition = value; }
        }

        protected string _elementName = "pdfa";

        [DisplayName("Element name")]
        [Description("Name of element used for storing information about the created PDFA.")]
        [Category("GeneratePDFA")]
        public string ElementName
        {
            get { return _elementName; }
            set { _elementName = value; }
        }

        protected string _fileHref = "xlink:href";

        [Description("Name of attribute containing the file reference. Typically, xlink:href.")]
        [DisplayName("Href attribute")]
        [Category("GeneratePDFA")]
        public string FileHref
        {
            get { return _fileHref; }
            set { _fileHref = value; }
        }

        protected string _fileTitle = "xlink:title";

        [DisplayName("Title attribute")]
        [Category("GeneratePDFA")]
        [Description("Name of attribute containing the file title (name). Leave empty to omit file title.")]
        public string FileTitle
        {
            get { return _fileTitle; }
            set { _fileTitle = value; }
        }

        protected string _fileSize = "Size";

        [Category("GeneratePDFA")]
        [Description("Name of attribute containing the file size in bytes. Leave empty to omit file size.")]
        [DisplayName("Size attribute")]
        public string FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        protected string _fileMD5 = "MD5Hash";

        [Category("GeneratePDFA")]
        [Description("Name of attribute containing the file MD5 Checksum. Leave empty to omit checksum.")]
        [DisplayName("Checksum attribute")]
        public string FileMD5
        {
            get { return _fileMD5; }
            set { _fileMD5 = value; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Looks for the converter at a fixed subpath, first under Program Files and then under
        /// Program Files (x86). If neither file exists, _executable stays unset until configured.
        /// </summary>
        public GeneratePDFA()
        {
            var programFiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"RISE to Galletia Software\Marshal OAIS PDFA\Marshal.OAIS.PDFA.exe");
            var programFilesX86 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"RISE to Galletia Software\Marshal OAIS PDFA\Marshal.OAIS.PDFA.exe");

            if (File.Exists(programFiles))
                _executable = programFiles;
            else if (File.Exists(programFilesX86))
                _executable = programFilesX86;
        }

        #endregion

        #region Operation interface

        protected override List<XmlNode> Perform(XmlNode node, Document document)
        {
			var res = new List<XmlNode>();
			var extensions = new List<string>();
			// FileTypes must be set: a null value throws here. Entries are trimmed, lose a leading
			// dot and are compared in lower case, so ".doc, docx" matches both, and DOCX too.
			foreach (var e in _fileTypes.Split(','))
				extensions.Add(e.Trim().TrimStart('.').ToLowerInvariant());
			// A null node yields an empty list and leaves the document unchanged.
			if (node != null)
			{
				// The file name comes from an element's InnerText or an attribute's Value. Any
				// other node type, or a blank value, or an unlisted extension, skips the node with
				// no change.
				string originalFile = node is XmlElement ? (node as XmlElement).InnerText : node is XmlAttribute ? node.Value : null;
				if (!String.IsNullOrWhiteSpace(originalFile) && extensions.Contains(Path.GetExtension(originalFile).TrimStart('.').ToLowerInvariant()))
				{
					// Only the file name part is kept and joined with the document's directory, so
					// any folder written in the XML is ignored.
					originalFile = Path.Combine(document.Info.DirectoryName, Path.GetFileName(originalFile));
					if (!File.Exists(originalFile))
						throw new FileNotFoundException(string.Format("The input file [{0}] is missing!", originalFile));
					// The root element has no parent element to take a sibling: stop before converting.
					var originalElement = node is XmlAttribute ? (node as XmlAttribute).OwnerElement : node;
					if (_elementPosition != PositionOfCopy.AsChild && !(originalElement.ParentNode is XmlElement))
						throw new InvalidOperationException(string.Format("The {0} element can't be placed beside the root element [{1}]!", _elementName, originalElement.Name));
					string outputFile = MakeOutputName(originalFile);
					// The stamp XPath is evaluated relative to the node. Only an element or
					// attribute match gives a message, and otherwise StampMessage is passed as "".
					var stampXPathNode = !String.IsNullOrWhiteSpace(_stampXPath) ? node.SelectSingleNode(_stampXPath, document.Manager) : null;
					var stampMessage = stampXPathNode is XmlElement ? (stampXPathNode as XmlElement).InnerText : stampXPathNode is XmlAttribute ? stampXPathNode.Value : null;
					// A message such as say "hi" is escaped to say \"hi\". The stamp settings are
					// appended unchanged after a space.
					var arguments = string.Format("SourceFile=\"{0}\" TargetFile=\"{1}\" StampMessage=\"{2}\"", originalFile, outputFile, EscapeArgument(stampMessage)) + (!String.IsNullOrWhiteSpace(_stampClientData) ? " " + _stampClientData : "");
					var psInfo = new ProcessStartInfo(_executable)
					{
						UseShellExecute = false,
						CreateNoWindow = true,
						Arguments = arguments ?? ""
					};
					// Blocks until the converter exits. The exit code is not read, and success is
					// judged only by whether outputFile exists afterwards.
					var process = Process.Start(psInfo);
					process.WaitForExit();
					process.Close();
					if (!File.Exists(outputFile))
						throw new FileNotFoundException(string.Format("The PDF file [{0}] was not created!", outputFile));
					XmlElement parentElement = null;
					if (_elementPosition == PositionOfCopy.AsChild)
					{
						// child of original element
						if (node is XmlElement)
							parentElement = node as XmlElement;
						else
							parentElement = (node as XmlAttribute).OwnerElement;
					}
					else
					{
						// sibling of original element
						if (node is XmlElement)
							parentElement = (XmlElement)(node as XmlElement).ParentNode;
						else
							parentElement = (XmlElement)(node as XmlAttribute).OwnerElement.ParentNode;
					}
					// Gives the new element the parent's prefix and namespace, so it serialises in
					// the same namespace as its parent.
					var newElement = !String.IsNullOrWhiteSpace(parentElement.Prefix) ? parentElement.OwnerDocument.CreateElement(parentElement.Prefix, _elementName, parentElement.NamespaceURI) : parentElement.OwnerDocument.CreateElement(_elementName, parentElement.NamespaceURI);
					// AppendChild puts the new element last among the parent's children, not
					// directly after the original element.
					parentElement.AppendChild(newElement);
					if (!string.IsNullOrWhiteSpace(_fileHref))
					{
						var newAttribute = _fileHref.StartsWith("xlink:") ? newElement.OwnerDocument.CreateAttribute(_fileHref, xlinkNamespaceUri) : newElement.OwnerDocument.CreateAttribute(_fileHref);
						// The href is relative, such as ./report.pdf, which resolves beside the
						// XML document where the PDF was written.
						newAttribute.Value = string.Format("./{0}", Path.GetFileName(outputFile));
						newElement.Attributes.Append(newAttribute);
					}
					if (!string.IsNullOrWhiteSpace(_fileTitle))
					{
						var newAttribute = _fileTitle.StartsWith("xlink:") ? newElement.OwnerDocument.CreateAttribute(_fileTitle, xlinkNamespaceUri) : newElement.OwnerDocument.CreateAttribute(_fileTitle);
						newAttribute.Value = string.Format("{0}", Path.GetFileName(outputFile));
						newElement.Attributes.Append(newAttribute);
					}
					if (!string.IsNullOrWhiteSpace(_fileSize))
					{
						var newAttribute = newElement.OwnerDocument.CreateAttribute(_fileSize);
						newAttribute.Value = string.Format("{0}", new FileInfo(outputFile).Length);
						newElement.Attributes.Append(newAttribute);
					}
					if (!string.IsNullOrWhiteSpace(_fileMD5))
					{
						using (var fileStream = File.OpenRead(outputFile))
						{
							var newAttribute = newElement.OwnerDocument.CreateAttribute(_fileMD5);
							// The 16-byte hash is written as 32 uppercase hex digits with the
							// dashes from BitConverter removed, so "0A-1B-…" becomes "0A1B…".
							newAttribute.Value = BitConverter.ToString(MD5.Create().ComputeHash(fileStream)).ToUpper().Replace("-", "");
							newElement.Attributes.Append(newAttribute);
						}
					}
					document.MarkAsModified();
					res.Add(newElement);
				}

			}
			return res;
		}

        /// <summary>
        /// Escapes a value for a double-quoted command-line argument. Backslashes before a quote
        /// are doubled and the quote is escaped, so a\"b becomes a\\\"b. Trailing backslashes are
        /// doubled so they don't escape the closing quote, so dir\ becomes dir\\. Null stays null,
        /// which string.Format prints as empty.
        /// </summary>
        static string EscapeArgument(string value)
        {
            if (value == null)
                return null;
            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        #endregion

        #region Load and save

        /// <summary>
        /// Same folder and base name, with the extension swapped for .pdf.
        /// </summary>
        protected string SuggestOutputName(string originalFile)
        {
            return Path.Combine(Path.GetDirectoryName(originalFile), Path.GetFileNameWithoutExtension(originalFile) + ".pdf");
        }

        /// <summary>
        /// Keeps the original base name and adds a growing number until the .pdf name is free. For
        /// report.doc with report.pdf present, it tries report1.pdf, then report2.pdf, and so on.
        /// </summary>
        protected string MakeOutputName(string originalFile)
        {
            int i = 0;
            var file = originalFile;
            while (File.Exists(SuggestOutputName(file)))
                file = Path.Combine(Path.GetDirectoryName(originalFile), Path.GetFileNameWithoutExtension(originalFile) + (++i) + Path.GetExtension(originalFile));
            return SuggestOutputName(file);
        }

        /// <summary>
        /// Every attribute is optional, and absent ones keep the constructor or field defaults.
        /// Position is parsed with case ignored, and an unrecognised value leaves AsSibling because
        /// TryParse sets the default on failure.
        /// </summary>
        public override void Load(XmlNode node)
        {
            if (node.Attributes["executable"] != null)
                _executable = node.Attributes["executable"].Value;
            if (node.Attributes["stamp"] != null)
                _stampXPath = node.Attributes["stamp"].Value;
            if (node.Attributes["stampSettings"] != null)
                _stampClientData = node.Attributes["stampSettings"].Value;
            if (node.Attributes["fileTypes"] != null)
                _fileTypes = node.Attributes["fileTypes"].Value;
            if (node.Attributes["result"] != null)
                _elementName = node.Attributes["result"].Value;
            if (node.Attributes["position"] != null)
                Enum.TryParse<PositionOfCopy>(node.Attributes["position"].Value, true, out _elementPosition);
            if (node.Attributes["hrefAttribute"] != null)
                _fileHref = node.Attributes["hrefAttribute"].Value;
            if (node.Attributes["sizeAttribute"] != null)
                _fileSize = node.Attributes["sizeAttribute"].Value;
            if (node.Attributes["titleAttribute"] != null)
                _fileTitle = node.Attributes["titleAttribute"].Value;
            if (node.Attributes["MD5Attribute"] != null)
                _fileMD5 = node.Attributes["MD5Attribute"].Value;
            base.Load(node);
        }

        public override void Save(XmlWriter writer)
        {
            // Writes the attribute names Load reads, so a saved configuration reloads with the
            // same settings.
            writer.WriteStartElement("GeneratePDFA", configNamespaceUri);
            writer.WriteAttributeString("executable", _executable);
            writer.WriteAttributeString("stamp", _stampXPath);
            writer.WriteAttributeString("stampSettings", _stampClientData);
            writer.WriteAttributeString("fileTypes", _fileTypes);
            writer.WriteAttributeString("result", _elementName);
            writer.WriteAttributeString("position", _elementPosition.ToString());
            writer.WriteAttributeString("hrefAttribute", _fileHref);
            writer.WriteAttributeString("sizeAttribute", _fileSize);
            writer.WriteAttributeString("titleAttribute", _fileTitle);
            writer.WriteAttributeString("MD5Attribute", _fileMD5);
            base.Save(writer);
            writer.WriteEndElement();
        }

        #endregion

        public override string ToString()
        {
			return string.Format("Generate {0} for {1}",_elementName??"",_fileTypes??"");
        }
    }
}
