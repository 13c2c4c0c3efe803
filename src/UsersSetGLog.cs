/*
 * Holds the user's log-viewer settings for XML serialization: switches, a path, and per-type lists
 * that the parsers read. GlogPara describes one log type by name, index, selection and color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GUart
{
    [Serializable]
    public class GlogPara
    {
        public string strTypeName { set; get; }
        public int TypeIndex { set; get; }
        public bool bSelected { set; get; }
        public string strLogColor { set; get; }
        /// <summary>
        /// A new entry starts unselected.
        /// </summary>
        public GlogPara(string strType, int idx, string strColor)
        {
            bSelected = false;
            strTypeName = strType;
            TypeIndex = idx;
            strLogColor = strColor;
        }
    }


    /*get GLogUserSetting*/
    [Serializable]
    public class UserSetGLog
    {
        /*Glog bool*/
        [System.Xml.Serialization.XmlAttribute("GLog")]
        public bool bGLog { set; get; }
        [System.Xml.Serialization.XmlAttribute("GLogUserHex")]
        public bool bGLogUserHex { set; get; }
        [System.Xml.Serialization.XmlAttribute("GLogXmlPath")]
        public string GLogXmlPath { set; get; }
        /*Glog info*/
        public List<string> GLogTypeValList;
        public List<string> GLogTypeNameList;
        /// <summary>
        /// One string per type value. The parsers read the entry at a frame's type index, and the
        /// last entry for plain text, and treat only the exact text "true" as shown.
        /// </summary>
        public List<string> GLogTypeSelList;
        public List<string> GLogTypeColList;

        [System.Xml.Serialization.XmlAttribute("UserAppLogColor")] 
        public string strUserAppLogColor { set; get; }
        [System.Xml.Serialization.XmlAttribute("UserAppLogSel")]
        public bool bUserAppLogSel { set; get; }
        public UserSetGLog()
        {
            GLogXmlPath = "";
            bGLogUserHex = false;

            GLogTypeValList = new List<string>();
            GLogTypeNameList = new List<string>();
            GLogTypeSelList = new List<string>();
            GLogTypeColList = new List<string>();
            bUserAppLogSel=true;
            // The default color is kept as text, the HTML form that ColorTranslator produces for
            // black.
            strUserAppLogColor = ColorTranslator.ToHtml(Color.Black);
            
        }
    }
}
