/*
 * Represents one XML document file. The DOM is loaded on the first access to XmlDocument, or built
 * by Create, then checked against the schema file for its SchemaVersion. The first node insert,
 * change or removal marks the document modified and dirty, and the handlers are then removed. Save
 * writes only dirty documents, tab-indented, clears the dirty flag and listens for changes again.
 * Type and SchemaVersion can be read straight from the file's root element without building a DOM.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Schema;

namespace MigrationLib
{
    internal class WwiseDocument
    {
        /// <summary>
        /// {0} is the type, {1} the schema version and {2} the empty section elements. For example,
        /// Create("Project","56",["States"]) gives &lt;WwiseDocument Type="Project"
        /// SchemaVersion="56"&gt;&lt;States /&gt;&lt;/WwiseDocument&gt;.
        /// </summary>
        static readonly string s_emptyDocTemplate = "<?xml version=\"1.0\"?><WwiseDocument Type=\"{0}\" SchemaVersion=\"{1}\">{2}</WwiseDocument>";


        internal WwiseDocument(string in_docFullPath)
        {
            m_fileFullPath = in_docFullPath;
        }

        // Can be called without triggering a document load
        internal string FileFullPath
        {
            get
            {
                return m_fileFullPath;
            }
        }

        // Can be called without triggering a document load
        internal bool FileExists
        {
            get
            {
                return File.Exists(m_fileFullPath);
            }
        }

        internal bool Loaded
        {
            get
            {
                return m_document != null;
            }
        }

        internal bool WasModified
        {
            get
            {
                return m_bWasModified;
            }
        }

        // Will load the document at first access
        internal XmlDocument XmlDocument
        {
            get
            {
                if (m_document == null)
                {
                    Load();
                }

                return m_document;
            }
        }

        internal void Create()
        {
            if (m_document == null)
            {
                m_document = new XmlDocument();
                // With no resolver, external resources referenced by the XML are not fetched.
                m_document.XmlResolver = null;
            }
        }

        /// <summary>
        /// Does nothing if a DOM already exists.
        /// </summary>
        internal void Create(string in_wwiseDocType, string in_schemaVersion, string[] in_docSections)
        {
            if (m_document == null)
            {
                StringBuilder docSections = new StringBuilder();
                foreach (string section in in_docSections)
                {
                    docSections.AppendFormat("<{0} />", section);
                }

                StringBuilder strDocData = new StringBuilder();
                strDocData.AppendFormat(s_emptyDocTemplate, in_wwiseDocType, in_schemaVersion, docSections);

                Create();
                // The handlers are registered only after this content is set, so a newly created
                // document is not dirty and Save skips it until it is changed.
                m_document.InnerXml = strDocData.ToString();
                Validate();
                RegisterForNodeChange();
            }
        }

        internal void Load()
        {
            try
            {
                Create();
                // The handlers are attached after loading, so loading itself does not mark the
                // document modified.
                m_document.Load(m_fileFullPath);
                Validate();
                RegisterForNodeChange();
            }
            catch (Exception)
            {
                // The DOM is reset to null so that Loaded stays false and the next access to
                // XmlDocument tries to load again.
                m_document = null;
                throw;
            }
        }

        private void RegisterForNodeChange()
        {
            m_document.NodeChanged += new XmlNodeChangedEventHandler(this.NodeChanged);
            m_document.NodeInserted += new XmlNodeChangedEventHandler(this.NodeChanged);
            m_document.NodeRemoved += new XmlNodeChangedEventHandler(this.NodeChanged);
        }

        internal void Save()
        {
            // WasModified is left as it is. Only the dirty flag is cleared, once the write has
            // finished.
            if (m_document != null && m_bIsDirty)
            {
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.Indent = true;
                xmlWriterSettings.IndentChars = "\t";

                try
                {
                    Directory.CreateDirectory(new FileInfo(m_fileFullPath).Directory.FullName);
                }
                catch(Exception) 
                {
                    // directory already may exist)
                }

                using (XmlWriter xmlWriter = XmlWriter.Create(m_fileFullPath, xmlWriterSettings))
                {
                    m_document.Save(xmlWriter);
                    m_bIsDirty = false;
                    RegisterForNodeChange();
                }
            }
        }

        /// <summary>
        /// Validates against the schema for the document's current SchemaVersion. Any exception is
        /// ignored, including a missing schema file and validation errors, so a call reports
        /// nothing to the caller.
        /// </summary>
        internal void Validate()
        {
            XmlSchema schema = null;

            try
            {
                schema = m_document.Schemas.Add(null, SchemaPath);
                m_document.Validate(null);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Removing the schema afterwards means a later call adds the schema matching the
                // version the document has then.
                if (schema != null)
                {
                    m_document.Schemas.Remove(schema);
                }
            }
        }

        internal string SchemaVersionAsString
        {
            get
            {
                string strSchemaVersion = "";
                try
                {
                    // do not create a document just for this (probable case of multiple infos read)
                    if (!Loaded)
                    {
                        // Only the root element's attribute is read, without building a DOM. If
                        // the file cannot be read, the value stays "".
                        using (XmlReader reader = XmlReader.Create(m_fileFullPath))
                        {
                            reader.MoveToContent();
                            strSchemaVersion = reader.GetAttribute("SchemaVersion") ?? "";
                            reader.Close();
                        }
                    }
                    else
                    {
                        // A missing attribute makes SelectSingleNode return null, and the
                        // exception that follows is caught, leaving "".
                        strSchemaVersion = m_document.SelectSingleNode("/WwiseDocument/@SchemaVersion").Value;
                    }
                }
                catch (Exception)
                {
                    // no schema version info
                }

                return strSchemaVersion;
            }
        }

        internal int SchemaVersionAsNumber
        {
            get
            {
                // Stays at -1 when the conversion throws. For example, "56" gives 56 and "5x"
                // gives -1.
                int schemaVersion = -1;
                try
                {
                    schemaVersion = Convert.ToInt32(SchemaVersionAsString);
                }
                catch (Exception)
                {
                    // val not set, or non convertible to int
                }
                return schemaVersion;
            }
        }

        internal string DocumentType
        {
            get
            {
                string strDocType = "";
                try
                {
                    // do not create a document just for this (probable case of multiple infos read)
                    if (!Loaded)
                    {
                        using (XmlReader reader = XmlReader.Create(m_fileFullPath))
                        {
                            reader.MoveToContent();
                            strDocType = reader.GetAttribute("Type");
                            reader.Close();
                        }
                    }
                    else
                    {
                        strDocType = m_document.SelectSingleNode("/WwiseDocument/@Type").Value;
                    }
                }
                catch (Exception)
                {
                    // val not found
                }

                return strDocType;
            }
        }

        internal string SchemaPath
        {
            get
            {
                // With the default setting, version 56 gives
                // <SchemasDirectory>\ObjectDataSchema.56.xsd.
                return string.Format("{0}.{1}.{2}", Path.Combine(SchemasDirectory, Properties.Settings.Default.SchemaFileBaseName), SchemaVersionAsString, "xsd");
            }
        }

        internal static string SchemasDirectory
        {
            get
            {
                // The folder is resolved against the application base directory, not the working
                // directory.
                string schemasDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Properties.Settings.Default.SchemaSubFolder);
                return schemasDirectory;
            }
        }

        /// <summary>
        /// Runs once per load and once after each save. It sets both flags and unsubscribes all
        /// three events, so later edits cost nothing until the next save. Removal works with new
        /// delegate instances because delegates compare equal on target and method.
        /// </summary>
        private void NodeChanged(object in_source, XmlNodeChangedEventArgs in_args)
        {
            m_bWasModified = true;
            m_bIsDirty = true;
            m_document.NodeChanged -= new XmlNodeChangedEventHandler(this.NodeChanged);
            m_document.NodeInserted -= new XmlNodeChangedEventHandler(this.NodeChanged);
            m_document.NodeRemoved -= new XmlNodeChangedEventHandler(this.NodeChanged);
        }

        string m_fileFullPath;
        /// <summary>
        /// Stays null until Create or Load succeeds.
        /// </summary>
        XmlDocument m_document;
        bool m_bWasModified;
        bool m_bIsDirty;
    }
}
