/*
 * Turns the program arguments into a mode, a root directory and a configuration file path. In AUTO
 * or MARSHAL mode the constructor also checks both paths and loads the configuration, so
 * Configuration is filled once construction succeeds.
 */
using Marshal.XmlEditor.Engine;
using System.IO;
namespace Marshal.XmlEditor
{
	public class CommandLine
	{
		public enum EMode
		{
			AUTO,
			MARSHAL,
			MANUAL
		}
		protected string _rootDirectory;
		protected string _configurationFile;
		/// <summary>
		/// MANUAL stays in effect for any argument count other than two or six, and both paths then
		/// stay null.
		/// </summary>
		protected CommandLine.EMode _mode = CommandLine.EMode.MANUAL;
		protected Configuration _configuration = new Configuration();
		public CommandLine.EMode Mode
		{
			get
			{
				return this._mode;
			}
		}
		public string RootDirectory
		{
			get
			{
				return this._rootDirectory;
			}
		}
		public Configuration Configuration
		{
			get
			{
				return this._configuration;
			}
		}
		public CommandLine(string[] args)
		{
			if (args.Length == 2)
			{
				this._mode = CommandLine.EMode.AUTO;
				this._rootDirectory = args[0];
				this._configurationFile = args[1];
			}
			else
			{
				// Six arguments select MARSHAL, but only the second and the sixth are read, as
				// root directory and configuration file.
				if (args.Length == 6)
				{
					this._mode = CommandLine.EMode.MARSHAL;
					this._rootDirectory = args[1];
					this._configurationFile = args[5];
				}
			}
			if (this._mode != CommandLine.EMode.MANUAL)
			{
				// Both checks run before Load, so a missing path throws out of the constructor and
				// nothing is loaded.
				if (!Directory.Exists(this._rootDirectory))
				{
					throw new DirectoryNotFoundException("Root directory missing, nothing to process!");
				}
				if (!File.Exists(this._configurationFile))
				{
					throw new FileNotFoundException("Configuration file not found!");
				}
				this._configuration.Load(this._configurationFile);
			}
		}
		public override string ToString()
		{
			return string.Format("{0}: {1} {2}", this._mode.ToString(), this._rootDirectory ?? "<no root>", this._configurationFile ?? "<no config>");
		}
	}
}
