/*
 * Gives helpers for a landing page XML node from a setting file: one decrypts the node's
 * ProductCode and Serial attributes and its UrlValue and Redirect children in place through
 * Aes.DecryptString, and others read a named child's text, test an attribute flag, look for a
 * named entry under Category children, and return a child URL only when it is an absolute http or
 * https address. GetLandingPageURL builds on GetChildContent, and no method keeps state between
 * calls.
 */
using System;
using System.Linq;
using System.Xml;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// This class has some utilities to analyze the XmlNode of the the landing page node in setting file
    /// </summary>
    public class AnalyzeLandingPageNode
    {
        /// <summary>
        /// Decrypt all string content in landing node
        /// </summary>
        public bool DecryptLandingPageNode(ref XmlNode node)
        {
            bool decryptResult = false;
            string decryptedContent = string.Empty;
            if (node != null)
            {
                // The node is cast to XmlElement, so a non-null node of another kind throws an
                // InvalidCastException here.
                XmlElement element = (XmlElement)node;

                // GetAttribute returns an empty string for a missing attribute, so absent or empty
                // attributes are left untouched.
                if (!string.IsNullOrEmpty(element.GetAttribute("ProductCode")))
                {
                    Aes.DecryptString(element.GetAttribute("ProductCode"), ref decryptedContent);
                    element.SetAttribute("ProductCode", decryptedContent);
                }
                if (!string.IsNullOrEmpty(element.GetAttribute("Serial")))
                {
                    Aes.DecryptString(element.GetAttribute("Serial"), ref decryptedContent);
                    element.SetAttribute("Serial", decryptedContent);
                }

                // Only direct children are visited; nested elements below UrlValue or Redirect are
                // not decrypted.
                XmlNodeList childNodes = element.ChildNodes;
                if (childNodes != null)
                {
                    XmlElement childElement;
                    foreach (XmlNode childNode in childNodes)
                    {
                        // Each child is cast to XmlElement, so a text or comment child throws an
                        // InvalidCastException and stops the loop.
                        childElement = (XmlElement)childNode;
                        //decrypt URL
                        if (childElement.Name == "UrlValue")
                        {
                            Aes.DecryptString(childElement.InnerText, ref decryptedContent);
                            childElement.InnerText = decryptedContent;
                        }                        
                        //decrypt Redirectable
                        if (childElement.Name == "Redirect")
                        {
                            Aes.DecryptString(childElement.InnerText, ref decryptedContent);
                            childElement.InnerText = decryptedContent;
                        }
                    }

                }

                // The result is true for any non-null node and comes from no DecryptString return
                // value.
                decryptResult = true;
            }
            return decryptResult;
        }

        /// <summary>
        /// Whether to post some args based on property
        /// </summary>
        public bool IsPostArgbyProperty(XmlElement element, string propertyName)
        {
            bool isPost = false;
            if (element != null)
            {
                string blank = element.GetAttribute(propertyName);
                // The check ignores case, so "True" or "true" gives true while "yes" or "1" gives
                // false.
                if (!string.IsNullOrEmpty(blank) && blank.ToUpperInvariant().Equals("TRUE"))
                    isPost = true;
            }

            return isPost;
        }

        /// <summary>
        /// Get special child element content
        /// </summary>
        public string GetChildContent(XmlNode node, string childName)
        {
            string content = string.Empty;
            XmlNodeList childNodes = null;
            if (node != null)
            {
                childNodes = node.ChildNodes;
                if (childNodes != null)
                {
                    XmlElement childElement;
                    foreach (XmlNode childNode in childNodes)
                    {
                        childElement = (XmlElement)childNode;
                        if (childElement.Name == childName)
                        {
                            content = childElement.InnerText;
                            break;
                        }
                    }
                }
            }
            return content;
        }

        /// <summary>
        /// check whether a node is in special category
        /// </summary>
        public bool IsSupportCategory(XmlNode node, string categoryName)
        {
            bool isSupport = false;
            XmlNodeList childNodes = null;
            if (node != null)
            {
                childNodes = node.ChildNodes;
                if (childNodes != null)
                {
                    XmlElement childElement;//category element
                    // Every Category child is scanned; the break below only ends the inner loop
                    // over that Category's own children.
                    foreach (XmlNode childNode in childNodes)
                    {
                        childElement = (XmlElement)childNode;
                        if (childElement.Name == "Category")
                        {
                            for (int i = 0; i < childElement.ChildNodes.Count; i++)
                            {
                                // The category is matched by element name, not by text, so for
                                // <Category><Free/></Category> and categoryName "Free" the result
                                // is true.
                                if(childElement.ChildNodes[i].Name.Equals(categoryName))
                                {
                                    isSupport = true;
                                    break;
                                }
                            }
                            
                        }
                    }
                }
            }

            return isSupport;          
        }

        /// <summary>
        /// get url from node, check whether the url is valid
        /// </summary>
        public string GetLandingPageURL(XmlNode node, string childName)
        {
            //get url
            string url = string.Empty;
            if (node != null)
            {
                // The URL text is taken from the first child whose name equals childName.
                url = GetChildContent(node, childName);

                //check whether url is valid:starts with http or https
                bool urlValidFlag = false;                
                try
                {
                    if (!string.IsNullOrEmpty(url))
                    {
                        Uri u = new Uri(url);
                        if (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps)
                        {
                            urlValidFlag = true;
                        }
                    }
                    
                }
                catch
                {
                    urlValidFlag = false;
                    //eat
                }
                // An empty string is returned both for a missing child and for an address that
                // failed these checks, so callers cannot tell the two cases apart.
                if (!urlValidFlag)
                {
                    url = string.Empty;
                }
            }

            return url;
        }

    }
}
