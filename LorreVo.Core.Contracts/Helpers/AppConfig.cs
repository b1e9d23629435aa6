/*
 * Loads key/value settings from an XML file embedded as a resource in T's assembly and returns
 * them by key. The file is parsed into a dictionary on the first Get. A subclass property can call
 * Get with no argument, so the property name becomes the key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace LorreVo.Core.Contracts.Helpers
{
	public abstract class AppConfig<T>
		where T : class, new()
	{
		private static T _default;
		private Dictionary<string, string> _settings;
		private Type _settingsType;
		private readonly string _configName;

		protected static T Default => _default ?? (_default = new T());

		protected AppConfig(string configName)
			: this()
		{
			_configName = configName;
		}

		protected AppConfig()
		{
			_settingsType = typeof(T);
		}

		protected string Get([CallerMemberName] string key = null)
		{
			if (_settings == null)
			{
				Initialize();
			}

			return _settings[key];
		}

		private void Initialize()
		{
			Assembly assembly = Assembly.GetAssembly(typeof(T));
			var resourceNames = assembly.GetManifestResourceNames();
			var config = ".config";
			if (_configName != null)
			{
				if (_configName == "prod")
				{
					config = ".config";
				}
				else
				{
					// For example, configName "dev" selects "app.dev.config", while null or "prod"
					// selects "app.config".
					config = "." + _configName + ".config";
				}
			}
			string fileName = "app" + config;
			// Manifest resource names carry a namespace prefix, so the match is made on the end of
			// the name.
			var resourcePath = resourceNames.FirstOrDefault(s => s.EndsWith(fileName));

			using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
			using (StreamReader sr = new StreamReader(stream))
			{
				XDocument xDocument = XDocument.Parse(sr.ReadToEnd());
				
				_settings = new Dictionary<string, string>();
				foreach (var item in xDocument.Root.Descendants())
				{
					string key = item.Attribute("key").Value;
					string value = item.Attribute("value").Value;
					// Dictionary.Add throws on a repeated key.
					_settings.Add(key, value);
				}
			}
		}
	}
}
