/*
 * Keeps a cursor over an XmlDocument: every read, attribute and edit call acts on the node in
 * _current. Only element children are counted or indexed, so text and comment nodes never shift an
 * index. Wrappers handed out by navigation share the document object, but each takes a snapshot of
 * the encoding and standalone settings, so later changes to those on one wrapper do not reach the
 * others. Loading swaps in a new document and reads the declaration's encoding and standalone
 * values, which SaveXml and SaveXmlToString write back, while SaveXmlForUpdate lets XmlDocument
 * write its own nodes. Every document is created through NewDocument, so none resolves external
 * resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// Wraps one XmlDocument and a current element. Members ending in 2 move the current element
    /// of this wrapper; the others return a new wrapper over the same document. Saving always
    /// writes the whole document.
    /// </summary>
    public class XMLWrapper
    {
        private XmlDocument _document;
        /// <summary>
        /// Holds an element or null; null in an empty wrapper, after Clear, and after GetRoot2 on
        /// an empty document.
        /// </summary>
        private XmlNode _current;
        /// <summary>
        /// Name handed to Encoding.GetEncoding when saving; it stays utf-8 until a loaded
        /// declaration or the Encoding property sets another.
        /// </summary>
        private string _encoding = "utf-8";
        private bool _standalone = false;
        /// <summary>
        /// Records whether standalone was given at all; while false, the written declaration has no
        /// standalone attribute.
        /// </summary>
        private bool _standaloneSet = false;

        public XMLWrapper()
        {
            _document = NewDocument();
            _current = null;
        }

        private XMLWrapper(XmlDocument document, XmlNode current, string encoding, bool standalone, bool standaloneSet)
        {
            _document = document;
            _current = current;
            _encoding = encoding;
            _standalone = standalone;
            _standaloneSet = standaloneSet;
        }

        private static XmlDocument NewDocument()
        {
            XmlDocument document = new XmlDocument();
            // A null resolver stops loading from fetching external DTDs or entities.
            document.XmlResolver = null;
            return document;
        }

        private XMLWrapper Wrap(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }
            // The new wrapper copies the current encoding and standalone values; later changes to
            // them on this wrapper do not reach it.
            return new XMLWrapper(_document, node, _encoding, _standalone, _standaloneSet);
        }

        /// <summary>
        /// Returns element children in document order; a null node gives an empty list, which
        /// callers treat as having no children.
        /// </summary>
        private List<XmlElement> ChildElements(XmlNode node)
        {
            List<XmlElement> children = new List<XmlElement>();
            if (node != null)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    XmlElement element = child as XmlElement;
                    if (element != null)
                    {
                        children.Add(element);
                    }
                }
            }
            return children;
        }

        private static XmlElement NextElement(XmlNode node)
        {
            // Skips text, comment and whitespace siblings so that sibling moves land only on
            // elements; gives null when no element follows.
            XmlNode next = (node == null) ? null : node.NextSibling;
            while (next != null && !(next is XmlElement))
            {
                next = next.NextSibling;
            }
            return next as XmlElement;
        }

        /// <summary>
        /// Breadth-first search below the current element, which is itself never matched, so a
        /// shallower match wins over an earlier, deeper one. Example: in
        /// &lt;a&gt;&lt;b&gt;&lt;c/&gt;&lt;/b&gt;&lt;c/&gt;&lt;/a&gt; searching from a for c, the
        /// queue holds b and then the second c; b's child c is queued behind it, so the direct
        /// child c is found.
        /// </summary>
        private XmlElement FindDescendant(string tag)
        {
            Queue<XmlElement> queue = new Queue<XmlElement>(ChildElements(_current));
            while (queue.Count > 0)
            {
                XmlElement element = queue.Dequeue();
                if (element.Name == tag)
                {
                    return element;
                }
                foreach (XmlElement child in ChildElements(element))
                {
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// nth counts from 0 among children with exactly this name: for children x, y, x, tag x
        /// with nth 1 gives the third child.
        /// </summary>
        private XmlElement ChildWithTag(string tag, int nth)
        {
            int count = 0;
            foreach (XmlElement child in ChildElements(_current))
            {
                if (child.Name == tag)
                {
                    if (count == nth)
                    {
                        return child;
                    }
                    count++;
                }
            }
            return null;
        }

        private XmlElement CreateChild(string tag, string text)
        {
            // The element is created by _document, so it can be inserted only into this document.
            XmlElement element = _document.CreateElement(tag);
            // Null or empty text leaves the element without a text node.
            if (!string.IsNullOrEmpty(text))
            {
                element.InnerText = text;
            }
            return element;
        }

        #region Load and save

        public bool LoadXmlFile(string fileName)
        {
            try
            {
                // Loads into a fresh document and swaps it in only on success, so a failed load
                // keeps the previous document and cursor.
                XmlDocument document = NewDocument();
                document.Load(fileName);
                SetDocument(document);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool LoadXml(string xml)
        {
            try
            {
                XmlDocument document = NewDocument();
                document.LoadXml(xml);
                SetDocument(document);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void SetDocument(XmlDocument document)
        {
            _document = document;
            _current = document.DocumentElement;
            // Only a declaration that is the first node is read. When it is missing or omits a
            // value, the encoding and standalone values from before are kept.
            XmlDeclaration declaration = document.FirstChild as XmlDeclaration;
            if (declaration != null)
            {
                if (!string.IsNullOrEmpty(declaration.Encoding))
                {
                    _encoding = declaration.Encoding;
                }
                if (!string.IsNullOrEmpty(declaration.Standalone))
                {
                    _standalone = declaration.Standalone == "yes";
                    _standaloneSet = true;
                }
            }
        }

        private void Write(XmlNode node, TextWriter textWriter)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Using the writer's encoding makes the declaration name the encoding that is actually
            // used for the output.
            settings.Encoding = textWriter.Encoding;
            using (XmlWriter writer = XmlWriter.Create(textWriter, settings))
            {
                if (_standaloneSet)
                {
                    // Standalone yes or no is written only when it was set explicitly or came from
                    // a loaded declaration.
                    writer.WriteStartDocument(_standalone);
                }
                else
                {
                    writer.WriteStartDocument();
                }
                if (node != null)
                {
                    node.WriteTo(writer);
                }
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Resolves _encoding by name: UTF-8 is returned without a byte order mark, and an unknown
        /// name also falls back to UTF-8 without a BOM.
        /// </summary>
        private Encoding FileEncoding()
        {
            try
            {
                Encoding encoding = System.Text.Encoding.GetEncoding(_encoding);
                if (encoding is UTF8Encoding)
                {
                    return new UTF8Encoding(false);
                }
                return encoding;
            }
            catch
            {
                return new UTF8Encoding(false);
            }
        }

        /// <summary>
        /// Writes the whole document, wherever the current element is, with the declaration set
        /// by Encoding and Standalone.
        /// </summary>
        public bool SaveXml(string fileName)
        {
            // With no root element or no file name, nothing is written.
            if (_document.DocumentElement == null || string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            try
            {
                // FileMode.Create truncates an existing file; while it is open, other processes
                // may read it but not write to it.
                using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
                using (StreamWriter writer = new StreamWriter(stream, FileEncoding()))
                {
                    Write(_document.DocumentElement, writer);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the loaded document back as it is, declaration included.
        /// </summary>
        public bool SaveXmlForUpdate(string fileName)
        {
            if (_document.DocumentElement == null || string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // XmlDocument.Save writes the document's own nodes, any loaded declaration
                    // included, instead of the declaration built from Encoding and Standalone.
                    _document.Save(stream);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string SaveXmlToString()
        {
            // Passes the chosen encoding so that the declaration in the returned string names it,
            // though the string itself is held as UTF-16.
            using (StringWriterWithEncoding writer = new StringWriterWithEncoding(FileEncoding()))
            {
                Write(_document.DocumentElement, writer);
                return writer.ToString();
            }
        }

        /// <summary>
        /// StringWriter reports UTF-16; this override lets the XML declaration name the chosen
        /// encoding instead.
        /// </summary>
        private class StringWriterWithEncoding : StringWriter
        {
            private readonly Encoding _writerEncoding;

            public StringWriterWithEncoding(Encoding encoding)
            {
                _writerEncoding = encoding;
            }

            public override Encoding Encoding
            {
                get { return _writerEncoding; }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The value is resolved only when writing, so it affects later saves of this wrapper, and
        /// an unknown name falls back to UTF-8.
        /// </summary>
        public string Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }

        public bool Standalone
        {
            get { return _standalone; }
            // Any set, even to false, makes the declaration carry an explicit standalone value.
            set
            {
                _standalone = value;
                _standaloneSet = true;
            }
        }

        /// <summary>
        /// Name of the current element. Setting it on an empty wrapper creates the root element.
        /// </summary>
        public string Tag
        {
            get { return (_current == null) ? string.Empty : _current.Name; }
            // On an empty wrapper this starts a new document with the element as root. Otherwise
            // it builds a new element, copies the attributes, moves every child across and puts
            // the new element in the old one's place. Other wrappers that point at the old element
            // no longer point into the tree.
            set
            {
                if (_current == null)
                {
                    // An empty wrapper discards whatever document it held and starts over.
                    _document = NewDocument();
                }
                XmlElement element = _document.CreateElement(value);
                if (_current == null)
                {
                    _document.AppendChild(element);
                }
                else
                {
                    foreach (XmlAttribute attribute in _current.Attributes)
                    {
                        element.SetAttribute(attribute.Name, attribute.Value);
                    }
                    // Taking FirstChild repeatedly moves the children across in order, because
                    // each append removes the child from the old element.
                    while (_current.FirstChild != null)
                    {
                        element.AppendChild(_current.FirstChild);
                    }
                    _current.ParentNode.ReplaceChild(element, _current);
                }
                _current = element;
            }
        }

        public string Content
        {
            get { return (_current == null) ? string.Empty : _current.InnerText; }
            // InnerText replaces every child, elements included, with a single text node; on an
            // empty wrapper this does nothing.
            set
            {
                if (_current != null)
                {
                    _current.InnerText = value;
                }
            }
        }

        public int NumChildren
        {
            get { return ChildElements(_current).Count; }
        }

        #endregion

        #region Navigation returning a new wrapper

        public XMLWrapper GetRoot()
        {
            return Wrap(_document.DocumentElement);
        }

        public XMLWrapper GetChild(int index)
        {
            List<XmlElement> children = ChildElements(_current);
            // The index counts element children only, from 0; an index out of range gives null.
            if (index < 0 || index >= children.Count)
            {
                return null;
            }
            return Wrap(children[index]);
        }

        public XMLWrapper FirstChild()
        {
            return GetChild(0);
        }

        public XMLWrapper NextSibling()
        {
            return Wrap(NextElement(_current));
        }

        public XMLWrapper FindChild(string tag)
        {
            return Wrap(FindDescendant(tag));
        }

        public XMLWrapper GetChildWithTag(string tag)
        {
            return Wrap(ChildWithTag(tag, 0));
        }

        public XMLWrapper GetNthChildWithTag(string tag, int nth)
        {
            return Wrap(ChildWithTag(tag, nth));
        }

        #endregion

        #region Navigation moving this wrapper

        public XMLWrapper GetRoot2()
        {
            // Returns this same wrapper for chaining; on an empty document the cursor becomes
            // null.
            _current = _document.DocumentElement;
            return this;
        }

        public XMLWrapper GetParent()
        {
            // At the root the parent is the document, not an element, so the cursor stays where it
            // is.
            if (_current != null && _current.ParentNode is XmlElement)
            {
                _current = _current.ParentNode;
            }
            return this;
        }

        /// <summary>
        /// A null target leaves the cursor unchanged, so a failed move keeps the wrapper where it
        /// was.
        /// </summary>
        private bool MoveTo(XmlNode node)
        {
            if (node == null)
            {
                return false;
            }
            _current = node;
            return true;
        }

        public bool GetChild2(int index)
        {
            List<XmlElement> children = ChildElements(_current);
            if (index < 0 || index >= children.Count)
            {
                return false;
            }
            return MoveTo(children[index]);
        }

        public bool FirstChild2()
        {
            return GetChild2(0);
        }

        public bool LastChild2()
        {
            // With no children the index is -1, so the move fails.
            return GetChild2(NumChildren - 1);
        }

        public bool NextSibling2()
        {
            return MoveTo(NextElement(_current));
        }

        public bool FindChild2(string tag)
        {
            return MoveTo(FindDescendant(tag));
        }

        #endregion

        #region Content of children

        public string GetChildContent(string tag)
        {
            // Only the first child with this name is read; a missing child gives an empty string,
            // not null.
            XmlElement child = ChildWithTag(tag, 0);
            return (child == null) ? string.Empty : child.InnerText;
        }

        public string GetChildContentByIndex(int index)
        {
            List<XmlElement> children = ChildElements(_current);
            if (index < 0 || index >= children.Count)
            {
                return string.Empty;
            }
            return children[index].InnerText;
        }

        #endregion

        #region Attributes

        public string GetAttrValue(string name)
        {
            XmlElement element = _current as XmlElement;
            // An absent attribute and an empty one both give an empty string.
            if (element == null || !element.HasAttribute(name))
            {
                return string.Empty;
            }
            return element.GetAttribute(name);
        }

        public void AddAttribute(string name, string value)
        {
            XmlElement element = _current as XmlElement;
            if (element != null)
            {
                // SetAttribute overwrites an existing value, so this acts like UpdateAttribute
                // except that it returns no result.
                element.SetAttribute(name, value);
            }
        }

        public bool UpdateAttribute(string name, string value)
        {
            XmlElement element = _current as XmlElement;
            if (element == null)
            {
                return false;
            }
            element.SetAttribute(name, value);
            return true;
        }

        #endregion

        #region Editing

        /// <summary>
        /// Appends a new last child and returns a wrapper on it; this wrapper's cursor does not
        /// move.
        /// </summary>
        public XMLWrapper NewChild(string tag, string text)
        {
            if (_current == null)
            {
                return null;
            }
            XmlElement element = CreateChild(tag, text);
            _current.AppendChild(element);
            return Wrap(element);
        }

        public XMLWrapper NewChildToFirst(string tag, string text)
        {
            if (_current == null)
            {
                return null;
            }
            XmlElement element = CreateChild(tag, text);
            // PrependChild places the element before every existing child, text nodes included.
            _current.PrependChild(element);
            return Wrap(element);
        }

        /// <summary>
        /// Copies the tree under the other wrapper's current element as the last child here.
        /// </summary>
        public bool AddChildTree(XMLWrapper tree)
        {
            if (_current == null || tree == null || tree._current == null)
            {
                return false;
            }
            // ImportNode with deep set to true copies the whole subtree into this document, so the
            // source stays unchanged and may belong to another document.
            _current.AppendChild(_document.ImportNode(tree._current, true));
            return true;
        }

        public bool DeleteChild(string attrName, string attrValue)
        {
            int numDelete = 0;
            return DeleteChild(attrName, attrValue, ref numDelete);
        }

        /// <summary>
        /// Removes every child whose attribute has the value; numDelete counts them.
        /// </summary>
        public bool DeleteChild(string attrName, string attrValue, ref int numDelete)
        {
            // The list is a snapshot, so removing children during the loop does not disturb the
            // iteration.
            foreach (XmlElement child in ChildElements(_current))
            {
                if (child.HasAttribute(attrName) && child.GetAttribute(attrName) == attrValue)
                {
                    _current.RemoveChild(child);
                    // numDelete is added to and never reset, so a caller's starting value carries
                    // into both the count and the result.
                    numDelete++;
                }
            }
            return numDelete > 0;
        }

        public bool DeleteCurrentNodeLastChild()
        {
            // Removes the last element child and leaves any trailing text; a null cursor gives an
            // empty list and false.
            List<XmlElement> children = ChildElements(_current);
            if (children.Count == 0)
            {
                return false;
            }
            _current.RemoveChild(children[children.Count - 1]);
            return true;
        }

        /// <summary>
        /// Removes the current element and moves to its parent.
        /// </summary>
        public bool ClearCurrentChild()
        {
            // The root cannot be removed this way, because its parent is the document.
            if (_current == null || !(_current.ParentNode is XmlElement))
            {
                return false;
            }
            XmlNode parent = _current.ParentNode;
            parent.RemoveChild(_current);
            // The cursor moves up because the removed node is no longer in the document.
            _current = parent;
            return true;
        }

        /// <summary>
        /// Removes the current element from the document; on the root this empties the document.
        /// </summary>
        public void Clear()
        {
            // At the root or on an empty wrapper the document is replaced by a new empty one;
            // other wrappers keep the old document object.
            if (_current == null || _current == _document.DocumentElement)
            {
                _document = NewDocument();
            }
            else if (_current.ParentNode != null)
            {
                _current.ParentNode.RemoveChild(_current);
            }
            // Whichever branch ran, the wrapper is empty afterwards.
            _current = null;
        }

        #endregion
    }
}
