using UnityEngine;
using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

namespace LanviMex.Utils {
    
    /// <summary>
    /// Null-tolerant readers for XML game data. The Node*, Attribute* and OwnNode* selector
    /// overloads match only direct children by exact, case-sensitive name; they are not XPath
    /// queries.
    /// </summary>
    public static class DataExtensions {

        /// <summary>Converts a string to an int value. a null string returns 0.</summary>
        public static int ToInt(this string val) {
            // Empty text also maps to 0. Other non-numeric text, or a number outside the int
            // range, throws from Convert.ToInt32 rather than falling back to 0.
            if (!string.IsNullOrEmpty(val))
                return Convert.ToInt32(val);
            return 0;
        }

        /// <summary>
        /// Converts a string to a boolean value.
        /// "true" and "1" evaluate to true.
        /// "false" and "0" evaluate to false.
        /// </summary>
        public static bool ToBool(this string val) {
            // Null or empty gives false. Anything other than "1", "0" or a true/false word (any
            // case) throws a FormatException, so "yes" or "2" is an error, not false.
            if (!string.IsNullOrEmpty(val))
            {
                if (val == "1")
                    return true;
                if (val == "0")
                    return false;
                return Convert.ToBoolean(val);
            }

            return false;
        }

        /// <summary>A string consisting of only letters and numbers returns true. Strings with spaces or symbols return false.</summary>
        public static bool IsAlphaNumeric(this string @val)
        {
            if (string.IsNullOrEmpty(@val))
                return false;

            // Only ASCII letters and digits pass; accented letters, underscores and spaces return
            // false. Lowercasing first lets the one key cover upper case.
            string alphaKey = "abcdefghijklmnopqrstuvwxyz0123456789";
            val = val.ToLower();
            for (int i = 0; i < val.Length; i++)
            {
                if (!alphaKey.Contains(val.Substring(i, 1)))
                    return false;
            }

            return true;
        }

        /// <summary>Creates a Param/value dictionary (chainable call).</summary>
        public static Dictionary<string, string> WithParamVal(this string key, string val)
        {
            // Returns a new dictionary on every call; chain AndParam on the result to add more
            // pairs.
            return new Dictionary<string, string>() { { key, val } };
        }

        /// <summary>Creates a Param/value dictionary (chainable call).</summary>
        public static Dictionary<string, string> WithParamVal(this string key, int val)
        {
            return new Dictionary<string, string>() { { key, val.ToString() } };
        }

        /// <summary>Adds one more Param/value (chainable call).</summary>
        public static Dictionary<string, string> AndParam(this Dictionary<string, string> dict, string key, string val)
        {
            // Dictionary.Add throws ArgumentException on a key already present, so each key may
            // appear only once in a chain. The same dictionary is returned, not a copy.
            dict.Add(key, val);
            return dict;
        }

        /// <summary>Adds one more Param/value (chainable call).</summary>
        public static Dictionary<string, string> AndParam(this Dictionary<string, string> dict, string key, int val)
        {
            dict.Add(key, val.ToString());
            return dict;
        }

        /// <summary>
        /// Shortcut for reading an int from a node.
        /// Returns the value inside the node,
        /// or the defaultValue if the node does not exist.
        /// </summary>
        public static int OwnNodeToInt(this XmlNode node, int defaultValue) {
            // Unlike the selector overloads, a null node is allowed here. A node that exists but
            // has empty text yields 0, not defaultValue.
            if (node == null)
                return defaultValue;

            return node.InnerText.ToInt();
        }

        /// <summary>
        /// Shortcut for reading a string from a node.
        /// Returns the value inside the node,
        /// or the defaultValue if the node does not exist.
        /// </summary>
        public static string OwnNodeToString(this XmlNode node, string defaultValue) {
            if (node == null)
                return defaultValue;

            return node.InnerText;
        }

        /// <summary>
        /// Shortcut for reading an int from a node.
        /// Returns the value inside the node,
        /// or 0 if it does not exist.
        /// </summary>
        public static int NodeToInt(this XmlNode node, string selector) {
            return NodeToInt(node, selector, 0);
        }

        /// <summary>
        /// Shortcut for reading an int from a node.
        /// Returns the value inside the node,
        /// or the specified default value if it does not exist.
        /// </summary>
        public static int NodeToInt(this XmlNode node, string selector, int defaultValue) {
            // node itself must not be null; only a missing child falls back to defaultValue. A
            // child that exists with empty text gives 0.
            var childNode = node.OptimSelectSingleNode(selector);

            if (childNode == null)
                return defaultValue;

            return childNode.InnerText.ToInt();
        }

        /// <summary>
        /// Shortcut for reading a string from a node.
        /// Returns the value inside the node,
        /// or string.Empty if it does not exist.
        /// </summary>
        public static string NodeToString(this XmlNode node, string selector) {
            return NodeToString(node, selector, string.Empty);
        }

        /// <summary>
        /// Shortcut for reading a string from a node.
        /// Returns the value inside the node,
        /// or the specified default value if it does not exist.
        /// </summary>
        public static string NodeToString(this XmlNode node, string selector, string defaultValue) {
            // A child that exists with empty text returns that empty string, not defaultValue.
            var childNode = node.OptimSelectSingleNode(selector);

            if (childNode == null)
                return defaultValue;

            return childNode.InnerText;
        }

        /// <summary>
        /// Shortcut for reading a bool from a node.
        /// Returns false if it does not exist.
        /// </summary>
        public static bool NodeToBool(this XmlNode node, string selector) {
            return NodeToBool(node, selector, false);
        }

        /// <summary>
        /// Shortcut for reading a bool from a node.
        /// Returns the specified default value if it does not exist.
        /// </summary>
        public static bool NodeToBool(this XmlNode node, string selector, bool defaultValue) {
            // A child that exists with empty text returns false, whatever defaultValue is.
            var childNode = node.OptimSelectSingleNode(selector);

            if (childNode == null)
                return defaultValue;

            return childNode.InnerText.ToBool();
        }

        /// <summary>
        /// Shortcut for reading all children from a node.
        /// Returns an empty XmlNodeList if the specified node does not exist.
        /// </summary>
        public static XmlNodeList NodeToChildren(this XmlNode node, string selector) {
            // Returns the children of the first matching child only. ChildNodes includes text and
            // comment nodes as well as elements.
            var childNode = node.OptimSelectSingleNode(selector);

            if (childNode == null)
                return new EmptyNodeList();

            return childNode.ChildNodes;
        }

        /// <summary>
        /// Shortcut for reading an XmlNodeList from a node using the selector,
        /// or an empty XmlNodeList if the node or selector do not exist.
        /// </summary>
        public static XmlNodeList SelectAllNodes(this XmlNode node, string selector) {
            // This one is a full XPath query through SelectNodes, so the selector may reach below
            // the direct children.
            var list = node.SelectNodes(selector);

            if (list == null)
                return new EmptyNodeList();

            return list;
        }

        /// <summary>
        /// Shortcut for reading an int from a node's attribute.
        /// Returns 0 if the node or attribute do not exist.
        /// </summary>
        public static int AttributeToInt(this XmlNode node, string selector, string attribute) {
            return AttributeToInt(node, selector, attribute, 0);
        }

        /// <summary>
        /// Shortcut for reading an int from a node's attribute.
        /// Returns the specified default value if the node or
        /// attribute do not exist.
        /// </summary>
        public static int AttributeToInt(this XmlNode node, string selector, string attribute, int defaultValue) {
            var childNode = node.OptimSelectSingleNode(selector);
            if (childNode == null)
                return defaultValue;

            // Only the first child with this name is checked; a later sibling carrying the
            // attribute is ignored.
            XmlAttribute attr = childNode.Attributes[attribute];
            if (attr == null)
                return defaultValue;

            return attr.Value.ToInt();
        }

        /// <summary>
        /// Shortcut for reading a string from a node's attribute.
        /// Returns string.Empty if the node or
        /// attribute do not exist.
        /// </summary>
        public static string AttributeToString(this XmlNode node, string selector, string attribute) {
            return AttributeToString(node, selector, attribute, string.Empty);
        }

        /// <summary>
        /// Shortcut for reading a string from a node's attribute.
        /// Returns the specified default value if the node or
        /// attribute do not exist.
        /// </summary>
        public static string AttributeToString(this XmlNode node, string selector, string attribute, string defaultValue) {
            var childNode = node.OptimSelectSingleNode(selector);
            if (childNode == null)
                return defaultValue;

            XmlAttribute attr = childNode.Attributes[attribute];
            if (attr == null)
                return defaultValue;

            return attr.Value.ToString();
        }

        /// <summary>
        /// Shortcut for reading a bool from a node's attribute.
        /// Returns false if the node or attribute do not exist.
        /// </summary>
        public static bool AttributeToBool(this XmlNode node, string selector, string attribute) {
            return AttributeToBool(node, selector, attribute, false);
        }

        /// <summary>
        /// Shortcut for reading an bool from a node's attribute.
        /// Returns the specified default value if the node or
        /// attribute do not exist.
        /// </summary>
        public static bool AttributeToBool(this XmlNode node, string selector, string attribute, bool defaultValue) {
            var childNode = node.OptimSelectSingleNode(selector);
            if (childNode == null)
                return defaultValue;

            XmlAttribute attr = childNode.Attributes[attribute];
            if (attr == null)
                return defaultValue;

            return attr.Value.ToBool();
        }

        /// <summary>
        /// Shortcut for reading an int from an attribute of the current node.
        /// Returns 0 if the attribute does not exist.
        /// </summary>
        public static int OwnAttributeToInt(this XmlNode node, string attribute) {
            return OwnAttributeToInt(node, attribute, 0);
        }

        /// <summary>
        /// Shortcut for reading an int from an attribute of the current node.
        /// Returns the specified default value if the attribute does not exist.
        /// </summary>
        public static int OwnAttributeToInt(this XmlNode node, string attribute, int defaultValue) {
            // A null node falls back to defaultValue, so these readers can take the result of a
            // lookup that found nothing.
            if (node == null)
                return defaultValue;

            XmlAttribute attr = node.Attributes[attribute];
            if (attr == null)
                return defaultValue;

            return attr.Value.ToInt();
        }

        /// <summary>
        /// Shortcut for reading a string from an attribute of the current node.
        /// Returns string.Empty if the attribute does not exist.
        /// </summary>
        public static string OwnAttributeToString(this XmlNode node, string attribute) {
            return OwnAttributeToString(node, attribute, string.Empty);
        }

        /// <summary>
        /// Shortcut for reading a string from an attribute of the current node.
        /// Returns the specified default value if the attribute does not exist.
        /// </summary>
        public static string OwnAttributeToString(this XmlNode node, string attribute, string defaultValue) {
            if (node == null)
                return defaultValue;

            XmlAttribute attr = node.Attributes[attribute];
            if (attr == null)
                return defaultValue;

            return attr.Value.ToString();
        }

        /// <summary>
        /// Shortcut for reading a bool from an attribute of the current node.
        /// Returns false if the attribute does not exist.
        /// </summary>
        public static bool OwnAttributeToBool(this XmlNode node, string attribute) {
            return OwnAttributeToBool(node, attribute, false);
        }

        /// <summary>
        /// Shortcut for reading a bool from an attribute of the current node.
        /// Returns the specified default value if the attribute does not exist.
        /// </summary>
        public static bool OwnAttributeToBool(this XmlNode node, string attribute, bool defaultValue) {
            if (node == null)
                return defaultValue;

            XmlAttribute attr = node.Attributes[attribute];
            if (attr == null)
                return defaultValue;

            return attr.Value.ToBool();
        }

        /// <summary>
        /// Shortcut for selecting a direct child node by its name,
        /// because SelectSingleNode is expensive.
        /// </summary>
        private static XmlNode OptimSelectSingleNode(this XmlNode node, string selector) {
            // Linear scan over direct children, stopping at the first ordinal name match; deeper
            // elements are never found. A null node throws here.
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                if (node.ChildNodes[i].Name.Equals(selector, StringComparison.Ordinal))
                    return node.ChildNodes[i];
            }

            return null;
        }

    }

    /// <summary>
    /// Returned when a lookup finds nothing, so callers can foreach or read Count without a null
    /// check.
    /// </summary>
    public class EmptyNodeList : XmlNodeList {

        /// <summary>
        /// Every index is out of range, so this returns null instead of throwing.
        /// </summary>
        public override XmlNode Item(int index) {
            return null;
        }

        public override System.Collections.IEnumerator GetEnumerator() {
            return new EmptyNodeListEnumerator();
        }

        public override int Count {
            get { return 0; }
        }

        public  class EmptyNodeListEnumerator : IEnumerator {

            public bool MoveNext() {
                return false;
            }

            public void Reset() {
            }

            public object Current {
                // MoveNext is always false, so Current is never valid; reading it throws as the
                // IEnumerator contract allows.
                get { throw new InvalidOperationException(); }
            }
        }
    }
}
