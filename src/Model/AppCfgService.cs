namespace SolteZo.Model
{
    using System;
    using System.Text;
    using System.Windows;
    using System.Xml;
    using Language;

    /// <summary>
    /// 应用程序配置文件的操作类
    /// </summary>
    /// 
    public class AppCfgService
    {
        /// <summary>
        /// 配置文件
        /// </summary>
        static string XmlFile=Environment.CurrentDirectory+@"\Laser.config";

        /// <summary>
        /// xml文档的属性
        /// </summary>
        public static XmlDocument CfgXmlDoc { get; private set; }
        
        /// <summary>
        /// 配置文件中是否存在指定节点
        /// </summary>
        /// <param name="cfgName">节点名称</param>
        /// <returns>是否存在指定节点</returns>
        public static bool HasNode(string cfgName)
        {
            // Every lookup on the root reloads the file into a new CfgXmlDoc, so unsaved edits
            // from before are lost. Only the root's direct children are searched; a comment or
            // text node there never matches a name.
            CfgXmlDoc = new XmlDocument();
            CfgXmlDoc.Load(XmlFile);
            if (CfgXmlDoc.DocumentElement != null)
                foreach (XmlNode o in CfgXmlDoc.DocumentElement)
                    if (o.Name.Equals(cfgName))
                        return true;
            return false;
        }

        /// <summary>
        /// 子配置文件中是否存在指定节点
        /// </summary>
        /// <param name="xmlnode"></param>
        /// <param name="cfgName">节点名称</param>
        /// <returns>是否存在指定节点</returns>
        public static bool HasChildNode(XmlNode xmlnode,string cfgName)
        {
            // No reload here: xmlnode stays in the current CfgXmlDoc, so a child added to it is
            // written by SaveCfg.
            if (xmlnode != null)
                foreach (XmlNode o in xmlnode.ChildNodes)
                    if (o.Name.Equals(cfgName))
                        return true;
            return false;
        }

        /// <summary>
        /// 根据名称获取指定的节点
        /// </summary>
        /// <param name="cfgName">节点名称</param>
        /// <returns>可返回空</returns>
        public static XmlElement GetNode(string cfgName)
        {
            CfgXmlDoc = new XmlDocument();
            CfgXmlDoc.Load(XmlFile);
            if (CfgXmlDoc.DocumentElement != null)
            {
                foreach (XmlNode o in CfgXmlDoc.DocumentElement)
                    if (o.Name.Equals(cfgName))
                        return (XmlElement)o;
                // Never returns null. A missing entry throws XmlException with the entry name.
                throw new XmlException(string.Format(LanguageService.GetString("Missing entry in configuration file!"), cfgName));
            }
            throw new XmlException(string.Format(LanguageService.GetString("Missing entry in configuration file!"), "root"));
        }
        /// <summary>
        /// 根据名称获取指定的子节点
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="cfgName">节点名称</param>
        /// <returns></returns>
        public static XmlElement GetSecondNode(XmlElement ele, string cfgName)
        {
            // Searches one level only and does not reload. A null ele throws
            // NullReferenceException.
            foreach (XmlNode o in ele.ChildNodes)
                if (o.Name.Equals(cfgName))
                    return (XmlElement)o;
            throw new XmlException(string.Format(LanguageService.GetString("Missing entry in configuration file!"), cfgName));
        }

        /// <summary>
        /// 根据名称添加相关节点
        /// </summary>
        /// <param name="cfgName">节点名称</param>
        /// <returns>新添加的节点</returns>
        public static XmlElement AddNode(string cfgName)
        {
            CfgXmlDoc = new XmlDocument();
            CfgXmlDoc.Load(XmlFile);
            if (CfgXmlDoc.DocumentElement != null)
            {
                // The new element lives in the freshly loaded document. It persists only if
                // SaveCfg runs before the next reload.
                var newXmlNode = CfgXmlDoc.CreateElement(cfgName);
                CfgXmlDoc.DocumentElement.AppendChild(newXmlNode);
                return newXmlNode;
            }
            throw new XmlException(string.Format(LanguageService.GetString("Missing entry in configuration file!"), "root"));
        }

        /// <summary>
        /// 添加子Node节点
        /// </summary>
        /// <param name="xmlnode"></param>
        /// <param name="cfgName">节点名称</param>
        /// <returns></returns>
        public static XmlElement AddNode(XmlElement xmlnode, string cfgName)
        {
            if (xmlnode != null)
            {
                // The element joins xmlnode's own document. It is saved only if that is still the
                // current CfgXmlDoc.
                var newXmlNode = xmlnode.OwnerDocument.CreateElement(cfgName);
                xmlnode.AppendChild(newXmlNode);
                return newXmlNode;
            }
            throw new XmlException(string.Format(LanguageService.GetString("Missing entry in configuration file!"), "root"));
        }

        /// <summary>
        /// 保存修改后的配置文件
        /// </summary>
        public static void SaveCfg()
        {
            // Writes nothing until some lookup has loaded the file. The path is the process's
            // current directory, not the executable's.
            if (CfgXmlDoc != null)
                CfgXmlDoc.Save(XmlFile);
        }
    }
}
