/*
 * Rewrites a slash-separated XPath by dropping its first two slash-separated parts and wrapping
 * every prefix before a bracketed step in parentheses; for example "/a/b/c[1]/d" becomes
 * "(/b)/c[1]/d".
 */
using System;
using System.Linq;
using System.Text;

namespace AgentCore.Util
{
    public static class XPathUtils
    {
        public static string GetXPathWindowsComponent(string xPath)
        {
            string[] split = xPath.Split('/');
            int numberOfBrackets = 0;

            StringBuilder newXPath = new StringBuilder();

            // Input with two or fewer parts returns an empty string.
            if (split.Length > 2)
            {
                // Each bracketed part from index 3 on closes the part before it, and the matching
                // opening parentheses are all prepended, so they nest.
                for (int i = 3; i < split.Length; i++)
                {
                    if (split[i].Contains("["))
                    {
                        split[i - 1] += ")";
                        numberOfBrackets++;
                    }
                }

                for (int i = 0; i < numberOfBrackets; i++)
                {
                    newXPath.Append("(");
                }

                for (int i = 2; i < split.Length; i++)
                {
                    newXPath.Append("/" + split[i]);
                }
            }

            return newXPath.ToString();
        }
    }
}
