/*
 * Loads a function block's XML description from a folder and returns the link attribute of one
 * named Menu element. The parser keeps one XmlDocument and one namespace manager for all lookups.
 * SetXMLPath must run first, and each lookup then reloads the document for the named block before
 * querying it.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace ParameterDispatcher
{
    public class ParameterXMLParser
    {
        /// <summary>
        /// Shared by both lookups; every call replaces its contents with the newly loaded file.
        /// </summary>
        private XmlDocument m_XMLDoc;
        private string m_XMLFilePath;
        private XmlNamespaceManager m_namespaceManager;

        public ParameterXMLParser()
        {
            m_XMLDoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities referenced by the
            // file.
            m_XMLDoc.XmlResolver = null;
            // Built on the document's name table so that prefixes resolve against the same
            // atomized names the parser produces.
            m_namespaceManager = new XmlNamespaceManager(m_XMLDoc.NameTable);
            // The prefixes bound here are the ones the XPath queries use; "commonSA" must match
            // the namespace of the Menu elements or the queries find nothing.
            m_namespaceManager.AddNamespace("df", "http://www.iec.ch/61850/2003/SCL");
            m_namespaceManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            m_namespaceManager.AddNamespace("commonSA", "commonSA.dravevio.com");
           
        }

        public void SetXMLPath(string xmlPath)
        {
            // Lookups join this folder with a backslash and the block name.
            m_XMLFilePath = xmlPath;
        }

        /// <summary>
        /// Returns the link of the function block's 'Group selection' menu.
        /// </summary>
        /// <param name="fbName">Name of the function block in question.</param>
        /// <returns>The link value, or an empty string if the file or the link is not found</returns>
        public string GetSettingGroupParameter(string fbName)
        {
            try
            {
                // For folder "C:\FB" and block "X", this loads "C:\FB\X.xml". A missing file
                // returns an empty string, while other load errors propagate to the caller.
                m_XMLDoc.Load(m_XMLFilePath + "\\" + fbName + ".xml");

            }
            catch (System.IO.FileNotFoundException)
            {
                return "";
            }
            string xpath = @"//commonSA:Menu[@name='Group selection']/@link";
            XmlNode linkNode = null;
            string link = "";

            try
            {
                // Returns the first matching attribute in document order; later menus with the
                // same name are ignored.
                linkNode = m_XMLDoc.SelectSingleNode(xpath, m_namespaceManager);
                if (linkNode != null)
                    link = linkNode.Value;
            }
            catch (System.Xml.XPath.XPathException e)
            {
                // An XPath error is shown to the user, and the empty default is returned.
                MessageBox.Show(e.Message);
            }
            return link;
        }

        /// <summary>
        /// Returns the link of the function block's 'Active group' menu.
        /// </summary>
        /// <param name="fbName">Name of the function block in question.</param>
        /// <returns>The link value, or an empty string if the file or the link is not found</returns>
        public string GetActiveSettingGroupParameter(string fbName)
        {
            try
            {
                // Same path rule and error handling as GetSettingGroupParameter; only the menu
                // name in the query differs.
                m_XMLDoc.Load(m_XMLFilePath + "\\" + fbName + ".xml");

            }
            catch (System.IO.FileNotFoundException)
            {
                return "";
            }

            string xpath = @"//commonSA:Menu[@name='Active group']/@link";
            XmlNode linkNode = null;
            string link = "";

            try
            {
                linkNode = m_XMLDoc.SelectSingleNode(xpath, m_namespaceManager);
                if (linkNode != null)
                    link = linkNode.Value;
            }
            catch (System.Xml.XPath.XPathException e)
            {
                MessageBox.Show(e.Message);
            }

            return link;
        }

    }
}
