/*
 * Shows, as an HTML page in an embedded browser, which extension classes and methods an assembly
 * provides. CurrentConfiguration must be set before the form loads, because Load builds a
 * CustomInspector from it and fills the combo box with that inspector's assemblies. Browsing to a
 * DLL adds the result of Inspect and selects it. Each selection change rebuilds the whole page
 * from the selected assembly's classes, their perform method and their listener methods, with text
 * taken from Description attributes where present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Marshal.XmlEditor.Engine;
using System.Reflection;
using System.IO;
namespace Marshal.XmlEditor
{
	public partial class FormInspector : Form
	{
		/// <summary>
		/// Created in the Load handler; buttonBrowse_Click depends on it already being set.
		/// </summary>
		private CustomInspector _inspector;
		public Configuration CurrentConfiguration
		{
			get;
			set;
		}
		public FormInspector()
		{
			this.InitializeComponent();
		}
		private void FormInspector_Load(object sender, EventArgs e)
		{
			this._inspector = new CustomInspector(this.CurrentConfiguration);
			this._inspector.Customs.ForEach(delegate(CustomInspector.CustomAssembly custAssembly)
			{
				this.comboBoxAssemblies.Items.Add(custAssembly);
			});
		}
		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlogOpen = new OpenFileDialog();
			dlogOpen.Multiselect = false;
			dlogOpen.Filter = "DLL files (*.dll)|*.dll|All files (*.*)|*.*";
			if (dlogOpen.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// Selecting the new last item raises SelectedIndexChanged, which renders its
					// page. If Inspect throws, nothing is added and the exception message is shown
					// instead.
					this.comboBoxAssemblies.Items.Add(this._inspector.Inspect(dlogOpen.FileName));
					this.comboBoxAssemblies.SelectedIndex = this.comboBoxAssemblies.Items.Count - 1;
				}
				catch (Exception ex)
				{
					MessageBox.Show(string.Format("The file {0} could not be loaded:\r\n\r\n{1}", dlogOpen.FileName, ex.Message), "Error loading assembly", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			// Reached on every path, including cancel, because the catch above handles Inspect
			// failures.
			dlogOpen.Dispose();
		}
		private void comboBoxAssemblies_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Fixed descriptions for listener methods, keyed by method name; a listener whose name
			// is not a key gets an empty description.
			Dictionary<string, string> listenerDesc = new Dictionary<string, string>
			{

				{
					"Enter",
					"Invoked when entering a directory."
				},

				{
					"Exit",
					"Invoked when exiting a directory."
				},

				{
					"OptOut",
					"Filter controlling what XML files to process."
				},

				{
					"Begin",
					"Invoked before processing an XML file."
				},

				{
					"End",
					"Invoked after processing an XML file."
				}
			};
			// Page head. The stylesheet comes from application settings and is inserted as is.
			// IE=edge asks the WebBrowser control for its newest rendering mode.
			List<string> html = new List<string>
			{
				"<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.1//EN\" \"http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd\">",
				"<html xmlns=\"http://www.w3.org/1999/xhtml\">",
				"<head>",
				"<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\" />",
				"<meta http-equiv=\"content-type\" content=\"text/html; charset=utf-8\" />",
				"<style type=\"text/css\">",
				Properties.Settings.Default.CSS,
				"</style>",
				"</head>",
				"<body>"
			};
			// When nothing is selected, or the item is not a CustomAssembly, the page keeps an
			// empty body but still replaces the old one.
			if (this.comboBoxAssemblies.SelectedItem is CustomInspector.CustomAssembly)
			{
				CustomInspector.CustomAssembly custAssembly = this.comboBoxAssemblies.SelectedItem as CustomInspector.CustomAssembly;
				html.Add("<div class=\"assembly\">");
				html.Add(string.Format("<div class=\"assemblyName\">{0}</div>", Path.GetFileName(custAssembly.CodeAssembly.Location)));
				html.Add(string.Format("<div class=\"assemblyFullName\">{0}</div>", custAssembly.CodeAssembly.FullName));
				html.Add(string.Format("<div class=\"assemblyLocation\">{0}</div>", custAssembly.CodeAssembly.Location));
				List<CustomInspector.CustomAssembly.CustomClass> classes = custAssembly.ListClasses();
				// Each class gets a header with its full name and Description text, then a methods
				// block: the perform method first, if there is one, followed by every listener
				// method.
				if (classes.Count > 0)
				{
					html.Add("<div class=\"classes\">");
					classes.ForEach(delegate(CustomInspector.CustomAssembly.CustomClass custClass)
					{
						html.Add("<div class=\"assemblyClass\">");
						html.Add("<div class=\"classHeader\">");
						html.Add(string.Format("<div class=\"className\">{0}</div>", custClass.ClassType.FullName));
						html.Add(string.Format("<div class=\"classAttr\">{0}</div>", this.GetClassDescription(custClass.ClassType)));
						html.Add("</div>");
						html.Add("<div class=\"methods\">");
						if (custClass.PerformMethod != null)
						{
							html.Add("<div class=\"method\">");
							html.Add(string.Format("<div class=\"methodName\">{0}</div>", custClass.PerformMethod.Name));
							html.Add(string.Format("<div class=\"methodDesc\">{0}</div>", "Custom operation"));
							html.Add(string.Format("<div class=\"methodAttr\">{0}</div>", this.GetMethodDescription(custClass.PerformMethod)));
							html.Add("</div>");
						}
						if (custClass.ListenerMethods.Count > 0)
						{
							custClass.ListenerMethods.ForEach(delegate(MethodInfo mi)
							{
								html.Add("<div class=\"method\">");
								html.Add(string.Format("<div class=\"methodName\">{0}</div>", mi.Name));
								html.Add(string.Format("<div class=\"methodDesc\">{0}</div>", listenerDesc.ContainsKey(mi.Name) ? listenerDesc[mi.Name] : string.Empty));
								html.Add(string.Format("<div class=\"methodAttr\">{0}</div>", this.GetMethodDescription(mi)));
								html.Add("</div>");
							});
						}
						html.Add("</div>");
						html.Add("</div>");
					});
					html.Add("</div>");
				}
				else
				{
					// Shown when no class qualifies; the help link target comes from settings.
					html.Add(string.Format("<div class=\"noclasses\">There are no classes containing XmlEditor extension methods in this assembly. Please, refer to the <a href=\"{0}\">Marshal XmlEditor documentation</a> for more information on how to implement an extension.</div>", Properties.Settings.Default.helpurl));
				}
				html.Add("</div>");
			}
			html.AddRange(new string[]
			{
				"</body>",
				"</html>"
			});
			// Assigning DocumentText loads this page into the browser, replacing the previous one.
			this.webBrowser.DocumentText = string.Join("\r\n", html.ToArray());
		}
		private void buttonClose_Click(object sender, EventArgs e)
		{
			// Setting DialogResult closes a modally shown form and returns OK to the caller.
			this.DialogResult = DialogResult.OK;
		}
		/// <summary>
		/// Returns the type's Description text, or an empty string when there is none. Without the
		/// attribute, GetCustomAttribute yields null and reading Description throws, which the
		/// catch turns into the empty result.
		/// </summary>
		private string GetClassDescription(Type c)
		{
			try
			{
				Attribute attr = c.GetCustomAttribute(typeof(DescriptionAttribute));
				DescriptionAttribute da = (DescriptionAttribute)attr;
				return da.Description;
			}
			catch (Exception)
			{
			}
			return string.Empty;
		}
		/// <summary>
		/// Same lookup as GetClassDescription, applied to a method.
		/// </summary>
		private string GetMethodDescription(MethodInfo mi)
		{
			try
			{
				Attribute attr = mi.GetCustomAttribute(typeof(DescriptionAttribute));
				DescriptionAttribute da = (DescriptionAttribute)attr;
				return da.Description;
			}
			catch (Exception)
			{
			}
			return string.Empty;
		}
	}
}
