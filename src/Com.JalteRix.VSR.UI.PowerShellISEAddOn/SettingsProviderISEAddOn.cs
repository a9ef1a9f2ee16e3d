/*
 * Settings provider that reads application-scoped values from the add-on assembly's own .config
 * file rather than the host's, and never writes. GetPropertyValues first gives every requested
 * property a default-backed value. It then overwrites those whose setting appears in the section
 * named after this namespace plus ".Settings". Read failures are logged and leave the defaults in
 * place.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Xml;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn
{
    internal class SettingsProviderISEAddOn : SettingsProvider
    {
        #region Data

        private static readonly string AttribName	      = "name";
		/// <summary>
		/// Element name of the settings section, "Com.JalteRix.VSR.UI.PowerShellISEAddOn.Settings";
		/// Initialize sets it again.
		/// </summary>
		private static string          TagNamespace       = typeof(SettingsProviderISEAddOn).Namespace + ".Settings";
		private static readonly string TagSetting         = "setting";
        private static readonly string TagValue           = "value";

        #endregion


        #region Properties (Overriden)

        public override string ApplicationName
        {
            // Settings are tied to this assembly's module file name; assignments are ignored.
            get { return typeof(SettingsProviderISEAddOn).Assembly.ManifestModule.Name; }		// the name of the assembly this resides in
            set { } // do nothing
        }

        #endregion

        #region Properties

        public string ApplicationConfigFile { get; private set; }

        #endregion


        #region Public Methods (Overriden)

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(ApplicationName, config);
			// The assembly path plus ".config", so ...\X.dll reads ...\X.dll.config.
			ApplicationConfigFile = typeof(SettingsProviderISEAddOn).Assembly.Location + ".config";
			TagNamespace = typeof(SettingsProviderISEAddOn).Namespace + ".Settings";
        }


		public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
		{
			SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();

			// step 1: prefill value collection with default values
			foreach (SettingsProperty property in collection)
			{
				SettingsPropertyValue value = new SettingsPropertyValue(property);
				// With no serialized value assigned, reading this value falls back to the
				// property's DefaultValue.
				value.IsDirty = false;

				values.Add(value);
			}

			// step 2, 3: check if application config file can be found and if it has valid setting nodes
			ReadApplicationScopedSettings(ref values);

			return values;
		}

        #region Helpers

		private void ReadApplicationScopedSettings(ref SettingsPropertyValueCollection values)
		{
			if (File.Exists(ApplicationConfigFile))
			{
				try
				{
					using (XmlTextReader reader = new System.Xml.XmlTextReader(ApplicationConfigFile))
					{
						// A null resolver stops the reader from fetching external resources such
						// as DTDs.
						reader.XmlResolver = null;
						if (reader != null && reader.ReadToFollowing(TagNamespace))
						{
							using (XmlReader subTree = reader.ReadSubtree())
							{
								// ReadSubtree confines the search to setting elements inside the
								// section.
								while (subTree.ReadToFollowing(TagSetting))
								{
									try
									{
										if (subTree.MoveToAttribute(AttribName))
										{
											string attribValue = subTree.Value;
											// Names not among the requested properties, and
											// properties without the application-scope attribute,
											// are skipped.
											if (values[attribValue] != null && this.IsApplicationScoped(values[attribValue].Property)) // only overwriting app scoped props
											{
												// This takes the next value element after the name
												// attribute, which lies inside this setting when the
												// setting has one.
												if (subTree.ReadToFollowing(TagValue))
												{
													// The element text becomes the serialized value,
													// which the settings system later converts to the
													// property type.
													values[attribValue].SerializedValue = subTree.ReadElementContentAsObject();
												}
											}
										}
									}
									catch (XmlException e)
									{
										Log.ASR.WarnFormat(e, "Error reading application settings from {0}", ApplicationConfigFile);
									}
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					Log.ASR.WarnFormat(e, "Error reading application settings from {0}", ApplicationConfigFile);
				}
			}
		}

		private bool IsUserScoped(SettingsProperty property)
		{
			return property.Attributes.ContainsKey(typeof(UserScopedSettingAttribute));
		}

		private bool IsApplicationScoped(SettingsProperty property)
		{
			return property.Attributes.ContainsKey(typeof(ApplicationScopedSettingAttribute));
		}

		#endregion
        
        #region Public Methods

        /// <summary>
        /// Values are never stored, so calling Save on these settings persists nothing.
        /// </summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
			// we do not allow this

        }

        #endregion
		
        #endregion
    }
}
