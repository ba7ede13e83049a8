/*
 * Keeps a board number sequence per day and per fabric in an XML file under the production path.
 * The constructor creates the folder, and a file with an empty History root, when they are
 * missing, then loads the file and checks the root name. FindBoardNumber finds or adds the Day
 * element for today and the given fabric and leaves the shared navigator on it. Increment relies
 * on that position to write the next number back and save the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace ObvaVo
{
    public class BoardNumberManager
    {
        #region Constructors
        public BoardNumberManager()
        {
            var createNew = false;
            if (!Directory.Exists(Constants.ProductionPath))
            {
                Directory.CreateDirectory(Constants.ProductionPath);
                createNew = true;
            }
            try
            {
                xmlDoc = new XmlDocument();
                // Only a missing file leads to a new file being written below with an empty
                // <History> root; other load failures propagate and leave the file untouched.
                xmlDoc.Load(BoardNumberFileName);
            }
            catch (FileNotFoundException)
            {
                //File does not exist
                createNew = true;
            }
            if (xmlDoc == null) //This doesn't seem to work if the file does exist, 
            //the document is not null but not loaded (unless the file is corrupted?)
            {
                createNew = true;
            }
            if (createNew)
            {
                using (writer = new StreamWriter(BoardNumberFileName))
                {
                    writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                    writer.WriteLine("<" + RootName + ">");
                    writer.WriteLine("</" + RootName + ">");
                }
                xmlDoc.Load(BoardNumberFileName);
            }
            nav = xmlDoc.CreateNavigator();
            // Check <History> root
            var lineNo = 0;
            // The first child of the loaded document must carry RootName; otherwise the
            // constructor throws an ArgumentException.
            if (!nav.MoveToFirstChild())
            {
                throw new ArgumentException(string.Format("Script Fail line {0}: Missing <History> node", lineNo)
                    + Environment.NewLine);
            }
            lineNo++;
            if (nav.Name != RootName)
            {
                throw new ArgumentException(string.Format("Script Fail line {0}: Root Item is not <Script>", lineNo)
                    + Environment.NewLine);
            }
        }
        #endregion

        #region Methods
        public int FindBoardNumber(EFabric fab)
        {
            // The navigator is moved back to the root element on each call, because an earlier
            // call leaves it on a Day element.
            nav.MoveToRoot();
            nav.MoveToFirstChild();
            var templateDate = GetBoardNumberDateTemplate; //Assume looking for today's board number
            var strDate = string.Format(templateDate, DateTime.Today.ToShortDateString());
            var templateFab = GetBoardNumberFabTemplate;
            var strFab = string.Format(templateFab, fab);
            // The query has the form //Day[@Date='today' and @EFabric='fabric']. The date comes
            // from ToShortDateString, so it follows the current culture's short date format.
            var strQuery = GetBoardNumberQueryBegin + strDate + " and " + strFab + GetBoardNumberQueryEnd;
            var xPath = XPathExpression.Compile(strQuery);
            var addNew = false; //Flag to add new element
            if (xPath == null)
            {
                addNew = true;  //Add new elements if empty
            }
            var nodes = nav.Select(xPath);
            if (nodes.Count == 0)
            {
                addNew = true;
            }
            if (nodes.Count > 1)
            {
                throw new ArgumentException("More than one entry for today has been found");
            }
            if (addNew)
            {
                // A new Day element starts with the text 0 and receives the Date and EFabric
                // attributes. It exists only in memory until Increment saves the document.
                nav.AppendChildElement(null, DayElementName, null, "0"); // Start a new board number sequence
                nodes = nav.Select("//Day[last()]");
                nodes.MoveNext();
                nav = nodes.Current;
                nav.CreateAttribute(null, DateAttributeName, null, DateTime.Today.ToShortDateString());
                nav.CreateAttribute(null, FabricAttributeName, null, fab.ToString());
            }
            else
            {
                nodes.MoveNext();
                nav = nodes.Current;
            }
            var value = 1;
            if (!Int32.TryParse(nav.Value, out value))
            {
                throw new ArgumentException("Value for tag <Day> is not a number");
            }
            // A number whose low byte is zero is moved up by one, so 0 becomes 1 and 256 becomes
            // 257. The stored value is not changed here.
            if ((value & 0xff) == 0)
            {
                value++;    //Skip 0 as board number
            }
            return value;
        }

        public void Increment(EFabric fab)
        {
            // FindBoardNumber leaves nav on the matching Day element, so SetValue writes there. On
            // a new day the sequence reads 0, 1 is returned, and 2 is stored.
            var boardNumber = FindBoardNumber(fab);
            boardNumber++;
            nav.SetValue(boardNumber.ToString());
            SaveXml();
        }

        private void SaveXml()
        {
            xmlDoc.Save(BoardNumberFileName);
        }
        #endregion

        #region Members
        /// <summary>
        /// The file name is built by plain concatenation, so ProductionPath has to end with a path
        /// separator.
        /// </summary>
        private static string BoardNumberFileName = Constants.ProductionPath + "BoardNumbers.xml";
        private static string RootName = "History";
        private static string DayElementName = "Day";
        private static string DateAttributeName = "Date";
        private static string FabricAttributeName = "EFabric";
        private static string GetBoardNumberQueryBegin = "//" + DayElementName + "[";
        private static string GetBoardNumberQueryEnd = "]";
        private static string GetBoardNumberDateTemplate = "@" + DateAttributeName + "='{0}'";
        private static string GetBoardNumberFabTemplate = "@" + FabricAttributeName + "='{0}'";
        #endregion
        private System.IO.StreamWriter writer;
        private XmlDocument xmlDoc;
        private XPathNavigator nav;
    } // BoardNumberManager
}
