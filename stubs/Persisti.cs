// Stand-in for the client API of the REM persistence server (Ixvera.IFace.Persisti): the resource tree is kept in an XML file,
// the one named by PERSIST_REM_FILE or else rem.xml beside the program. Each Set writes the file back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Ixvera.IFace.Persisti
{
    /// <summary>
    /// The REM persistence server.
    /// </summary>
    public interface IPersist
    {
        /// <summary>Opens a session for the named client.</summary>
        IServerSession RegisterClient(string clientName);
    }

    /// <summary>
    /// A client's session on the REM persistence server.
    /// </summary>
    public interface IServerSession
    {
        /// <summary>Gets the root resource.</summary>
        IResource GetRoot();

        /// <summary>Gets the resource at a path of names from the root, split at '/'; null and found false when a name is missing.</summary>
        IResource GetResourceByPath(string path, out bool found);

        /// <summary>Ends the session.</summary>
        void UnregisterClient();
    }

    /// <summary>
    /// A resource with attributes and child resources.
    /// </summary>
    public interface IResource
    {
        /// <summary>Gets the child with the id, null when there is none.</summary>
        IResource GetChildResource(int id);

        /// <summary>Gets the first child; found tells whether there is one.</summary>
        IResource GetFirstChildResource(ref bool found);

        /// <summary>Gets the child after the current one; found tells whether there is one.</summary>
        IResource GetNextChildResource(IResource current, ref bool found);

        /// <summary>Gets the first child whose attribute has the value; found tells whether there is one.</summary>
        IResource GetChildResourceByAttributeValue(int attributeId, string value, ref bool found);

        /// <summary>True if the resource has the attribute.</summary>
        bool HasAttribute(int attributeId);

        /// <summary>Gets an integer attribute.</summary>
        int GetIntAttribute(int attributeId);

        /// <summary>Gets a string attribute.</summary>
        string GetStringAttribute(int attributeId);

        /// <summary>Gets a boolean attribute.</summary>
        bool GetBooleanAttribute(int attributeId);

        /// <summary>Sets an integer attribute.</summary>
        void SetIntAttribute(int attributeId, int value);

        /// <summary>Sets a boolean attribute.</summary>
        void SetBooleanAttribute(int attributeId, bool value);
    }

    /// <summary>
    /// Connects to the REM persistence server.
    /// </summary>
    public static class PersistConnector
    {
        /// <summary>Connects to the server kept in the file named by PERSIST_REM_FILE, or else in rem.xml beside the program.</summary>
        public static IPersist Connect()
        {
            string file = Environment.GetEnvironmentVariable("PERSIST_REM_FILE");
            return new XmlPersist(string.IsNullOrEmpty(file) ? Path.Combine(AppContext.BaseDirectory, "rem.xml") : file);
        }
    }

    internal sealed class XmlPersist : IPersist, IServerSession
    {
        private readonly string mFile;
        private XDocument mDocument;

        internal XmlPersist(string file)
        {
            mFile = file;
        }

        public IServerSession RegisterClient(string clientName)
        {
            var session = new XmlPersist(mFile);
            session.mDocument = XDocument.Load(mFile);
            return session;
        }

        public IResource GetRoot()
        {
            return new XmlResource(this, Document.Root);
        }

        public IResource GetResourceByPath(string path, out bool found)
        {
            XElement element = Document.Root;
            foreach (string name in path.Split('/'))
            {
                element = element?.Elements("Resource").FirstOrDefault(e => (string)e.Attribute("name") == name);
            }
            found = element != null;
            return found ? new XmlResource(this, element) : null;
        }

        public void UnregisterClient()
        {
            mDocument = null;
        }

        internal void Save()
        {
            Document.Save(mFile);
        }

        private XDocument Document
        {
            get
            {
                return mDocument ?? throw new InvalidOperationException("Client is not registered");
            }
        }
    }

    internal sealed class XmlResource : IResource
    {
        private readonly XmlPersist mSession;
        private readonly XElement mElement;

        internal XmlResource(XmlPersist session, XElement element)
        {
            mSession = session;
            mElement = element;
        }

        public IResource GetChildResource(int id)
        {
            return Wrap(mElement.Elements("Resource").FirstOrDefault(e => (string)e.Attribute("id") == id.ToString()));
        }

        public IResource GetFirstChildResource(ref bool found)
        {
            return Wrap(mElement.Elements("Resource").FirstOrDefault(), ref found);
        }

        public IResource GetNextChildResource(IResource current, ref bool found)
        {
            return Wrap(((XmlResource)current).mElement.ElementsAfterSelf("Resource").FirstOrDefault(), ref found);
        }

        public IResource GetChildResourceByAttributeValue(int attributeId, string value, ref bool found)
        {
            return Wrap(mElement.Elements("Resource").FirstOrDefault(e => (string)Find(e, attributeId)?.Attribute("value") == value), ref found);
        }

        public bool HasAttribute(int attributeId)
        {
            return Find(mElement, attributeId) != null;
        }

        public int GetIntAttribute(int attributeId)
        {
            return int.Parse(GetStringAttribute(attributeId));
        }

        public string GetStringAttribute(int attributeId)
        {
            return (string)Attribute(attributeId).Attribute("value");
        }

        public bool GetBooleanAttribute(int attributeId)
        {
            return bool.Parse(GetStringAttribute(attributeId));
        }

        public void SetIntAttribute(int attributeId, int value)
        {
            Attribute(attributeId).SetAttributeValue("value", value);
            mSession.Save();
        }

        public void SetBooleanAttribute(int attributeId, bool value)
        {
            Attribute(attributeId).SetAttributeValue("value", value);
            mSession.Save();
        }

        private static XElement Find(XElement resource, int attributeId)
        {
            return resource.Elements("Attribute").FirstOrDefault(a => (string)a.Attribute("id") == attributeId.ToString());
        }

        private XElement Attribute(int attributeId)
        {
            return Find(mElement, attributeId) ?? throw new KeyNotFoundException("Attribute " + attributeId + " not found");
        }

        private IResource Wrap(XElement element)
        {
            return element == null ? null : new XmlResource(mSession, element);
        }

        private IResource Wrap(XElement element, ref bool found)
        {
            found = element != null;
            return Wrap(element);
        }
    }
}
