/*
 * Returns the compiled form of each XPath string through one shared instance, compiling a string
 * only the first time it is requested. Entries are never removed, so the cache grows with every
 * distinct expression text.
 */
using System.Collections.Generic;
using System.Xml.XPath;

namespace MigrationLib
{
    class XPathExpressionsCache
    {
        private XPathExpressionsCache()
        { }

        internal static XPathExpressionsCache Get { get { return s_singleton; } }

        internal XPathExpression this[string in_xpath]
        {
            get
            {
                XPathExpression expr = null;
                // On a miss the string is compiled and stored, so the next request for the same
                // text returns the same object.
                if (!s_xpathToCompiled.TryGetValue(in_xpath, out expr))
                {
                    expr = XPathExpression.Compile(in_xpath);
                    s_xpathToCompiled[in_xpath] = expr;
                }
                
                return expr;
            }
        }

        static Dictionary<string, XPathExpression> s_xpathToCompiled = new Dictionary<string, XPathExpression>();
        static XPathExpressionsCache s_singleton = new XPathExpressionsCache();
    }
}
