using RenvarelLib.Logging;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Base.Serialize;
using FenriRix.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace FenriRix.Utilities
{
    /// <summary>
    /// Handles saving and loading project files.
    /// </summary>
    public static class FileManager
    {
        private static readonly byte[] ENCRYPT_VECTOR = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly string ENCRYPT_KEY = "YOUR_KEY";

        private static readonly string USAGE_DATA_FILE_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixbeza", "FenriRix", "Data", "Usage.xml");

        private const string PROJECT_DATA_ELEMENT = "ProjectData";
        private const string EEPROM_DATA_ELEMENT = "Eeprom";
        private const string PARAMETERS_ELEMENT = "Parameters";
        private const string PAGES_ELEMENT = "Pages";
        private const string PAGE_ELEMENT = "Page";
        private const string SUBROUTINE_DATA_ELEMENT = "SubroutineData";
        private const string SUBROUTINE_PAGE_ELEMENT = "SubroutinePage";
        private const string NUMBER_ATTRIBUTE = "Number";
        private const string ID_ATTRIBUTE = "Id";
        private const string SOURCE_SHAPE_ATTRIBUTE = "Source";
        private const string TARGET_SHAPE_ATTRIBUTE = "Target";
        private const string NAME_ATTRIBUTE = "Name";
        private const string SUBROUTINE_ID_ATTRIBUTE = "SubroutineID";
        private const string SUBROUTINE_TYPE_ATTRIBUTE = "SubroutineType";

        private const string USERS_FILE = "Users.ydu";

        public const string PROJECT_INFO_ELEMENT = "ProjectInfo";
        public const string PRO_USER_ELEMENT = "IsProUser";

        public const string DRIVE_MODEL_ELEMENT = "DriveModel";

        public const string PROPERTIES_ELEMENT = "Properties";

        public const string BLOCK_SHAPE_ELEMENT = "BlockShape";
        public const string BLOCK_ID_ELEMENT = "BlockId";

        public const string BLOCK_CONNECTION_ELEMENT = "BlockConnection";
        public const string BLOCK_SIMULATED_VALUE = "SimulatedValue";
        public const string TARGET_PORT_ID_ELEMENT = "TargetPortId";
        public const string SOURCE_PORT_ID_ELEMENT = "SourcePortId";

        public const string FILE_EXTENSION = ".ydwz";
        public const string SUBROUTINE_FILE_EXTENSION = ".ydwzs";
        public const string USERSFILE_EXTENSION = ".ydu";

        public const string FILE_TYPE_FILTER = "DWEZ projects (*.ydwz,*.ydwp)|*.ydwz;*.ydwp";
        public const string SUBROUTINE_FILE_TYPE_FILTER = "DWEZ files (*.ydwzs)|*.ydwzs";

        private static CryptoStream GetEncryptedStream(string filePath)
        {
            var fileStream = new FileStream(filePath, FileMode.Create);

            var encryptor = new RijndaelManaged().CreateEncryptor(new UnicodeEncoding().GetBytes(ENCRYPT_KEY), ENCRYPT_VECTOR);

            return new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write);
        }

        private static CryptoStream GetDecryptedStream(string filePath)
        {
            var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            var decryptor = new RijndaelManaged().CreateDecryptor(new UnicodeEncoding().GetBytes(ENCRYPT_KEY), ENCRYPT_VECTOR);

            return new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read);
        }

        public static Result<SubroutinePage> LoadSubroutine(string fileName, string filePath, ProjectInfo projectInfo, bool isProUser)
        {
            bool success = false;
            NotificationPopupType errorType = NotificationPopupType.FileMessageFailure;
            SubroutinePage subroutinePage = null;

            if (File.Exists(filePath))
            {
                XDocument document;
                using (CryptoStream stream = GetDecryptedStream(filePath))
                {
                    document = XDocument.Load(stream);
                }

                XElement subroutineDataElement = document.Element(SUBROUTINE_DATA_ELEMENT);

                if (subroutineDataElement != null)
                {
                    XElement proUserElement = subroutineDataElement.Descendants(PRO_USER_ELEMENT).FirstOrDefault();

                    bool? resBool = (proUserElement != null) ? (bool.Parse(proUserElement.Value)) : (bool?)null;

                    bool isValidSubroutine = proUserElement == null || isProUser || resBool == false;
                    if (isValidSubroutine)
                    {
                        XElement subroutinePageElement = subroutineDataElement.Element(SUBROUTINE_PAGE_ELEMENT);
                        int typeInt;
                        int.TryParse(subroutinePageElement.Attribute(SUBROUTINE_TYPE_ATTRIBUTE).Value, out typeInt);
                        subroutinePage = new SubroutinePage(subroutinePageElement.ToString(), 0, 0, fileName, 0, (PortType)typeInt);
                        success = true;
                    }
                    else if (!isValidSubroutine)
                    {
                        errorType = NotificationPopupType.IncompatibleSubroutineVersionMessageFailure;
                    }
                }
            }

            return new Result<SubroutinePage>(subroutinePage, success, errorType);
        }

        public static string UpdateSubroutineDiagram(string serializedDiagram, SubroutinePage subroutinePage)
        {
            int subroutineID = subroutinePage.SubroutineId;
            int outputID = subroutinePage.OutputBlock.BlockId;
            int pageNumber = subroutinePage.Number;

            XDocument document = XDocument.Parse(serializedDiagram);

            XElement page = document.Element(SUBROUTINE_PAGE_ELEMENT);

            page.SetAttributeValue(SUBROUTINE_ID_ATTRIBUTE, subroutineID);
            page.SetAttributeValue(NUMBER_ATTRIBUTE, pageNumber);

            foreach (var blockShape in document.Descendants(BLOCK_SHAPE_ELEMENT))
            {
                if (int.Parse((blockShape.Attribute(BLOCK_ID_ELEMENT).Value)) < 0)
                {
                    blockShape.SetAttributeValue(BLOCK_ID_ELEMENT, outputID);
                }
            }

            foreach (var blockConnection in document.Descendants(BLOCK_CONNECTION_ELEMENT))
            {
                if (int.Parse(blockConnection.Attribute(TARGET_PORT_ID_ELEMENT).Value) < 0)
                {
                    blockConnection.SetAttributeValue(TARGET_PORT_ID_ELEMENT, outputID);
                }
            }

            return document.ToString();
        }

        public static List<int> GetBlockIds(string serializedDiagram)
        {
            return XDocument.Parse(serializedDiagram).Descendants(BLOCK_SHAPE_ELEMENT).Select(blockShape =>
            {
                return int.Parse(blockShape.Attribute(BLOCK_ID_ELEMENT).Value);
            }
            ).ToList();
        }

        public static string RemoveMissingBlocks(string serializedDiagram, IEnumerable<int> missingBlocks)
        {
            XDocument document = XDocument.Parse(serializedDiagram);
            var missingShapes = document.Descendants(BLOCK_SHAPE_ELEMENT).Where(n => missingBlocks.Contains(int.Parse(n.Attribute(BLOCK_ID_ELEMENT).Value))).ToList();
            // A connection names its source and target shapes by their diagram ids.
            var missingShapeIds = missingShapes.Select(n => n.Attribute(ID_ATTRIBUTE).Value).ToList();

            foreach (var element in document.Descendants(BLOCK_CONNECTION_ELEMENT).ToList())
            {
                string target = element.Attribute(TARGET_SHAPE_ATTRIBUTE).Value;
                string source = element.Attribute(SOURCE_SHAPE_ATTRIBUTE).Value;

                if (missingShapeIds.Contains(target) || missingShapeIds.Contains(source))
                {
                    element.Remove();
                }
            }

            //Remove shape (block) elements whose id is one of the missing blocks.
            //This runs after block connections are removed above.
            missingShapes.Remove();

            return document.ToString();
        }

        public static bool SaveSubroutine(string fileName, string directory, ProjectInfo projectInfo, SubroutinePage subroutinePage, KeyValuePair<int, string> serializedDiagram, bool isProProject)
        {
            if (projectInfo == null) { return false; }

            var document = new XDocument();

            XElement projectInfoElement = ToXElement<ProjectInfo>(projectInfo);
            projectInfoElement.Descendants(PROPERTIES_ELEMENT).Remove();
            projectInfoElement.Add(new XElement(PRO_USER_ELEMENT, isProProject));

            XElement diagramElement = XElement.Parse(serializedDiagram.Value);
            var subroutinePageElement = new XElement(SUBROUTINE_PAGE_ELEMENT,
                new XAttribute(SUBROUTINE_ID_ATTRIBUTE, subroutinePage.SubroutineId),
                new XAttribute(SUBROUTINE_TYPE_ATTRIBUTE, (int)subroutinePage.OutputType),
                new XAttribute(NUMBER_ATTRIBUTE, subroutinePage.ID),
                new XAttribute(NAME_ATTRIBUTE, subroutinePage.Name),
                diagramElement);

            var root = new XElement(SUBROUTINE_DATA_ELEMENT, projectInfoElement, subroutinePageElement);

            document.Add(root);

            string filePath = directory + "\\" + fileName + SUBROUTINE_FILE_EXTENSION;
            if (Directory.Exists(filePath))
            {
                return false;
            }

            using (var stream = GetEncryptedStream(filePath))
            {
                byte[] toBytes = Encoding.Unicode.GetBytes(document.ToString());
                stream.Write(toBytes, 0, toBytes.Length);
            }
            return true;
        }

        /// <summary>
        /// Save this project to file.
        /// </summary>
        /// <param name="fileName">The full path to the file.</param>
        /// <returns>True if the save succeeded.</returns>
        public static bool Save(string fileName, ProjectInfo projectInfo, IEnumerable<PageBase> pages, Dictionary<int, string> serializedDiagrams, byte[] eepromData, DownloadParameters downloadParameters)
        {
            if (projectInfo == null) { return false; }
            var pagesToSave = pages.ToList();

            var document = new XDocument();

            XElement projectInfoElement = ToXElement<ProjectInfo>(projectInfo);
            XElement downloadParametersElement = ToXElement<DownloadParameters>(downloadParameters);
            var pagesRoot = new XElement(PAGES_ELEMENT);

            foreach (var diagram in serializedDiagrams)
            {
                PageBase page = pagesToSave.FirstOrDefault(p => p.ID == diagram.Key);

                string pageType = PAGE_ELEMENT;
                if (page is SubroutinePage) { pageType = SUBROUTINE_PAGE_ELEMENT; }

                if (page != null)
                {
                    XElement diagramElement = XElement.Parse(diagram.Value);

                    var pageRoot = new XElement(pageType,
                        new XAttribute(NUMBER_ATTRIBUTE, page.Number),
                        new XAttribute(ID_ATTRIBUTE, page.ID),
                        new XAttribute(NAME_ATTRIBUTE, page.Name),
                        diagramElement);

                    if (page is SubroutinePage subroutinePage)
                    {
                        pageRoot.SetAttributeValue(SUBROUTINE_ID_ATTRIBUTE, subroutinePage.SubroutineId);
                        pageRoot.SetAttributeValue(SUBROUTINE_TYPE_ATTRIBUTE, (int)subroutinePage.OutputType);
                    }

                    pagesRoot.Add(pageRoot);
                }
            }

            var root = new XElement(PROJECT_DATA_ELEMENT, projectInfoElement, downloadParametersElement, pagesRoot);

            if (eepromData != null)
            {
                root.Add(new XElement(EEPROM_DATA_ELEMENT, Convert.ToBase64String(eepromData)));
            }

            document.Add(root);

            if (fileName.EndsWith(FILE_EXTENSION, StringComparison.OrdinalIgnoreCase))
            {
                using (var stream = GetEncryptedStream(fileName))
                {
                    byte[] toBytes = Encoding.Unicode.GetBytes(document.ToString());
                    stream.Write(toBytes, 0, toBytes.Length);
                }
            }
            else
            {
                File.WriteAllText(fileName, document.ToString());
            }
            return true;
        }

        /// <summary>
        /// Open the specified project file.
        /// </summary>
        /// <param name="fileName">The full path to the file.</param>
        /// <returns>The loaded project data, or null if the file could not be loaded.</returns>
        public static ProjectData Load(string fileName)
        {
            if (File.Exists(fileName))
            {
                XDocument document;

                if (fileName.EndsWith(FILE_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    using (var stream = GetDecryptedStream(fileName))
                    {
                        document = XDocument.Load(stream);
                    }
                }
                else
                {
                    document = XDocument.Load(fileName);
                }

                XElement root = document.Element(PROJECT_DATA_ELEMENT);
                if (root != null)
                {
                    var pages = new List<PageBase>();

                    XElement pagesRoot = root.Element(PAGES_ELEMENT);
                    if (pagesRoot != null)
                    {
                        foreach (XElement node in pagesRoot.Elements(SUBROUTINE_PAGE_ELEMENT))
                        {
                            int number = 0;
                            int id;

                            XAttribute numberAttribute = node.Attribute(NUMBER_ATTRIBUTE);
                            XAttribute idAttribute = node.Attribute(ID_ATTRIBUTE);
                            XAttribute nameAttribute = node.Attribute(NAME_ATTRIBUTE);
                            XAttribute subroutineIDAttribute = node.Attribute(SUBROUTINE_ID_ATTRIBUTE);
                            XAttribute typeAttribute = node.Attribute(SUBROUTINE_TYPE_ATTRIBUTE);

                            if (numberAttribute != null && nameAttribute != null && subroutineIDAttribute != null && typeAttribute != null
                                && int.TryParse(numberAttribute.Value, out number)
                                && int.TryParse(subroutineIDAttribute.Value, out int subroutineID)
                                && int.TryParse(typeAttribute.Value, out int typeInt))
                            {
                                if (idAttribute != null) { int.TryParse(idAttribute.Value, out id); }
                                else { id = number; }

                                pages.Add(new SubroutinePage(node.FirstNode.ToString(), number, id, nameAttribute.Value, subroutineID,
                                    (PortType)typeInt));
                            }
                        }

                        foreach (XElement node in pagesRoot.Elements(PAGE_ELEMENT))
                        {
                            int number = 0;
                            int id;

                            XAttribute numberAttribute = node.Attribute(NUMBER_ATTRIBUTE);
                            XAttribute idAttribute = node.Attribute(ID_ATTRIBUTE);
                            XAttribute nameAttribute = node.Attribute(NAME_ATTRIBUTE);

                            if (numberAttribute != null && nameAttribute != null && int.TryParse(numberAttribute.Value, out number))
                            {
                                if (idAttribute != null) { int.TryParse(idAttribute.Value, out id); }
                                else { id = number; }

                                pages.Add(new Page(node.FirstNode.ToString(), number, id, nameAttribute.Value));
                            }
                        }
                    }

                    ProjectInfo projectInfo = null;

                    XElement projectInfoRoot = root.Element(PROJECT_INFO_ELEMENT);
                    if (projectInfoRoot != null)
                    {
                        projectInfo = FromXElement<ProjectInfo>(projectInfoRoot);
                        projectInfo.Directory = Path.GetDirectoryName(fileName);
                    }

                    var projectData = new ProjectData()
                    {
                        ProjectInfo = projectInfo,
                        Pages = pages
                    };

                    XElement downloadParametersRoot = root.Element(PARAMETERS_ELEMENT);
                    if (downloadParametersRoot != null)
                    {
                        projectData.DownloadParameters = FromXElement<DownloadParameters>(downloadParametersRoot);
                    }

                    XElement eepromDataRoot = root.Element(EEPROM_DATA_ELEMENT);
                    if(eepromDataRoot != null)
                    {
                        projectData.EepromData = System.Convert.FromBase64String(eepromDataRoot.Value);
                    }

                    return projectData;
                }
            }
            return null;
        }

        /// <summary>
        /// Serialize to an XElement
        /// </summary>
        /// <param name="obj">The object that will be serialized.</param>
        /// <param name="ignoreTimeChange">If true, the serialization will ignore the time that has passed since the last change</param>
        /// <returns></returns>
        public static XElement ToXElement<T>(T obj, bool ignoreTimeChange = false)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (TextWriter streamWriter = new StreamWriter(memoryStream))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                    if (ignoreTimeChange)
                    {
                        XmlAttributeOverrides attrOverrides = new XmlAttributeOverrides();
                        XmlAttributes attrs = new XmlAttributes();
                        // XmlIgnore the real member.
                        attrs.XmlIgnore = true;
                        // Set an alternative element name
                        attrs.XmlElements.Add(new XmlElementAttribute("LastChangeTimeString"));
                        // Tell the XmlSerializer to use the above attributes when it's serializing the type
                        attrOverrides.Add(typeof(T), "LastChangeTimeString", attrs);

                        // create a new XmlSerializer with the overrides and serialize/deserialize as usual
                        xmlSerializer = new XmlSerializer(typeof(T), attrOverrides);
                    }
                    xmlSerializer.Serialize(streamWriter, obj);
                    return XElement.Parse(Encoding.UTF8.GetString(memoryStream.ToArray()));
                }
            }
        }

        private static T FromXElement<T>(XElement xElement)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            return (T)xmlSerializer.Deserialize(xElement.CreateReader());
        }

        /// <summary>
        /// Save User IDs. Saves an encrypted version of the file.
        /// </summary>
        public static bool SaveUsers(UserData userData, string appDirectoryPath = null)
        {
            var document = new XDocument();
            var root = new XElement("AuthorizedUsers");
            document.Add(root);

            root.Add(new XElement("PrimaryUserName", userData.PrimaryUser));
            root.Add(userData.SecondaryUserIDsToArray().Select(x => new XElement("SecondaryUser", x)));

            string usersFilePath = Path.Combine(Base.Directories.GetAppDataDirectoryPath(appDirectoryPath), USERS_FILE);
            if (USERS_FILE.EndsWith(USERSFILE_EXTENSION, StringComparison.OrdinalIgnoreCase))
            {
                if (Directory.Exists(usersFilePath))
                {
                    return false;
                }

                using (var stream = GetEncryptedStream(usersFilePath))
                {
                    byte[] toBytes = Encoding.Unicode.GetBytes(document.ToString());
                    stream.Write(toBytes, 0, toBytes.Length);
                }
            }
            else
            {
                File.WriteAllText(usersFilePath, document.ToString());
            }
            return true;
        }

        public static UserData LoadUsers()
        {
            var userData = new UserData();

            string usersFilePath = Path.Combine(Base.Directories.GetAppDataDirectoryPath(), USERS_FILE);
            if (File.Exists(usersFilePath))
            {
                XDocument document;

                if (usersFilePath.EndsWith(USERSFILE_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    using (var stream = GetDecryptedStream(usersFilePath))
                    {
                        document = XDocument.Load(stream);
                    }
                }
                else
                {
                    document = XDocument.Load(usersFilePath);
                }

                userData.PrimaryUser = document.Descendants("PrimaryUserName").Single().Value;
                if (userData.PrimaryUser.Length == 7)
                {
                    userData.PrimaryUser = "0" + userData.PrimaryUser;
                }

                foreach (var user in document.Descendants("SecondaryUser"))
                {
                    string userValue = user.Value;
                    if (userValue.Length == 7)
                    {
                        userValue = "0" + userValue;
                    }

                    userData.AddSecondaryUser(userValue);
                }
            }
            else
            {
                EventLog.LogInfo("Users.ydu file not found.");
            }

            return userData;
        }

        public static UsageData GetCurrentUsageData()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(UsageData));

                if (File.Exists(USAGE_DATA_FILE_PATH))
                {
                    using (var stream = GetDecryptedStream(USAGE_DATA_FILE_PATH))
                    {
                        return serializer.Deserialize(stream) as UsageData;
                    }
                }
                else
                {
                    var newData = new UsageData
                    {
                        ApplicationGuid = Guid.NewGuid()
                    };
                    using (var stream = GetEncryptedStream(USAGE_DATA_FILE_PATH))
                    {
                        serializer.Serialize(stream, newData);
                        return newData;
                    }
                }
            }
            catch (Exception)
            { //The default catching of exceptions that surface since this is used at startup where it might not be configured correctly from the start.
                return null;
            }

        }

        public static void SaveUsageData(UsageData usageData)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(UsageData));

                using (var stream = GetEncryptedStream(USAGE_DATA_FILE_PATH))
                {
                    serializer.Serialize(stream, usageData);
                }
            }
            catch
            { //The default catching of exceptions that surface since this is used at startup where it might not be configured correctly from the start.
            }
        }
    }
}
