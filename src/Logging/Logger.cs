/*
 * Sends log messages to whoever subscribed to a static event. Each Log overload turns its
 * arguments into a list of typed tokens, pairs them with a numeric message ID and raises the
 * event, doing nothing when nobody has subscribed. LogMessage and LogToken only hold that ID and
 * those type/text pairs.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using System;

namespace MigrationLib.Logging
{
    public class Logger
    {
        Logger()
        { }

        public delegate void NewMessageHandler(LogMessage in_oMsg);

        public static event NewMessageHandler NewMessageEvent;

        public static void Log(LogMessage in_oMsg)
        {
            // Copying the event into a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            NewMessageHandler oNewMessageEvent = NewMessageEvent;

            if(oNewMessageEvent != null)
                oNewMessageEvent(in_oMsg);
        }

        public static void Log(MessageID in_iMsg, params object[] in_aParams)
        {
            Log(new LogMessage((int) in_iMsg, BuildTokenArray(in_aParams)));
        }

        public static void LogError(MessageID in_iMsg, XPathNavigator in_oNode, params object[] in_aParams)
        {
            List<LogToken> aTokens = BuildTokenArray(in_aParams);
            // The XML token is added after all parameter tokens, so it is always the last token of
            // an error message.
            aTokens.Add(new LogToken(LogToken.TokenType.XMLCode, in_oNode.OuterXml));

            Log(new LogMessage((int) in_iMsg, aTokens));
        }

        private static List<LogToken> BuildTokenArray(object[] in_aParams)
        {
            List<LogToken> aTokens = new List<LogToken>();

            foreach (object o in in_aParams)
            {
                String szParam = o as String;
                if (szParam != null)
                {
                    aTokens.Add(new LogToken(LogToken.TokenType.String, szParam));
                }
                else if(o is Guid)
                {
                    // The "B" format writes the hyphenated GUID digits inside braces.
                    aTokens.Add(new LogToken(LogToken.TokenType.Object, ((Guid)o).ToString("B")));
                }
                else
                {
                    // Parameters that are not strings, GUIDs or navigators, null included, produce
                    // no token, and a navigator with no non-empty ID attribute is dropped too,
                    // since GetAttribute returns an empty string when the attribute is absent.
                    XPathNavigator oNode = o as XPathNavigator;
                    if (oNode != null)
                    {
                        String szId = oNode.GetAttribute("ID", "");
                        if (szId != string.Empty)
                        {
                            aTokens.Add(new LogToken(LogToken.TokenType.Object, szId));
                        }
                    }
                }
            }
            return aTokens;
        }
    }

    public class LogMessage
    {
        int m_iID;
        List<LogToken> m_tokens;

        public LogMessage(int in_iMsgID, List<LogToken> in_tokens)
        {
            m_iID = in_iMsgID;
            m_tokens = in_tokens;
        }

        public int ID { get { return m_iID; } }

        /// <summary>
        /// Builds a new array on each call, so callers cannot change the stored token list.
        /// </summary>
        public LogToken[] Tokens { get { return m_tokens.ToArray(); } }
    }

    public class LogToken
    {
        public LogToken(TokenType in_eType, string in_szValue)
        {
            m_eType = in_eType;
            m_szValue = in_szValue;
        }

        public enum TokenType
        {
            String,
            Object,
            XMLCode
        }

        TokenType m_eType;
        String m_szValue;

        public TokenType Type { get { return m_eType; } }
        public String Value { get { return m_szValue; } }
    }
}
