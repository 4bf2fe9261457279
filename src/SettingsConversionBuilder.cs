/*
 * Loads the conversion library for the target document's specification and turns it into the
 * matching SettingsConversion. The constructor stores its arguments and loads at once. It names
 * the DLL after the encoded specification inside the conversion directory and instantiates the
 * first type implementing either library interface. Build picks SettingsConversion1 or
 * SettingsConversion2 by the interface that instance implements, checking version 1 first.
 */
using System;
using System.Reflection;
using Obtanix.SettingsConversion;
using Obtanix.DataAccess;
using Obtanix.Sid;
using System.IO;

namespace Obtanix.Settings
{
	public class SettingsConversionBuilder : IDisposable {
		private readonly string _settingsConversionDirectory;
		private Assembly _conversionAssembly;
		private readonly ISidDocument _targetSidDocument;
		private object _conversionLibrary;
		private readonly SettingsFile _sourceSettings;
		private readonly ISettingsEditor _settingsEditor;
		private readonly System.ComponentModel.ISynchronizeInvoke _synchronizer;

		public SettingsConversionBuilder(ISidDocument targetSidDocument,
			SettingsFile originalSettings, 
			ISettingsEditor settingsEditor, 
			string settingsConversionDirectory,
			System.ComponentModel.ISynchronizeInvoke synchronizer) 
		{
			_targetSidDocument = targetSidDocument;
			_sourceSettings = originalSettings;
			_settingsEditor = settingsEditor;
			_settingsConversionDirectory = settingsConversionDirectory;
			_synchronizer = synchronizer;
			LoadLibrary();
		}

		public void Dispose() 
		{
			_conversionAssembly = null;
			_conversionLibrary = null;
		}

		public SettingsConversion Build()
		{
			if (_conversionLibrary is ISettingsConversionLibrary1)
			{
				return new SettingsConversion1(_targetSidDocument, _sourceSettings, _settingsEditor,
					_settingsConversionDirectory, _synchronizer, _conversionLibrary as ISettingsConversionLibrary1);
			}
			else if (_conversionLibrary is ISettingsConversionLibrary2)
			{
				return new SettingsConversion2(_targetSidDocument, _sourceSettings, _settingsEditor,
					_settingsConversionDirectory, _synchronizer, _conversionLibrary as ISettingsConversionLibrary2);
			}
			return null;
		}

		/// <summary>
		/// A missing file returns silently. Every load or instantiation error, including the throw
		/// in CreateLibraryInstance, goes to Trace and is swallowed. In both cases
		/// _conversionLibrary stays null and Build returns null.
		/// </summary>
		private void LoadLibrary()
		{
			try
			{
				string assemblyName = _settingsConversionDirectory + "\\"
					+ FilenameStringConverter.Encode(_targetSidDocument.Specification) + ".dll";

				if (!File.Exists(assemblyName))
				{
					return;
				}
				
				_conversionAssembly = Assembly.LoadFile(assemblyName);
				CreateLibraryInstance();
			}
			catch(Exception exception)
			{
				System.Diagnostics.Trace.WriteLine(exception.ToString());
			}
		}

		private void CreateLibraryInstance()
		{
			foreach (Type type in _conversionAssembly.GetTypes())
			{
				// Interfaces are matched by simple name, and the first matching type in GetTypes
				// order wins.
				if (type.GetInterface("ISettingsConversionLibrary1") != null || type.GetInterface("ISettingsConversionLibrary2") != null)
				{
					_conversionLibrary = _conversionAssembly.CreateInstance(type.FullName);
					return;
				}
			}
			throw new Exception("Loaded assembly is not a conversion library!!! It neither implements ISettingsConversionLibrary1 nor ISettingsConversionLibrary2!!!");
		}
	}
}
