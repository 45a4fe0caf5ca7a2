/*
 * Builds a barcode string and a display text from an ordered list of pattern entries, using the
 * entity definitions given to the constructor. Each entry is matched to an entity by EntityId. Its
 * flags decide whether the entity's hidden prefix and value join the barcode, and whether its
 * visible prefix and label value become a display line. Entries are read in list order, so that
 * order sets the layout of both outputs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ethics.HelperModules.Barcode
{
    public class BarcodeBoxPatternDetail
    {
        public Int64 Id { get; set; }
        public int EntityId { get; set; }
        public int srNo { get; set; }
        public bool includeInBarcode { get; set; }
        public bool inCludeInText { get; set; }
        public bool lineBreak { get; set; }
    }
    public class BarcodeEntities
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string prefix { get; set; }
        public string prefixhidden { get; set; }
        public int length { get; set; }
        public string EndChar { get; set; }
        public string SysDefineName { get; set; }
        public string ValueToReplaced { get; set; }
        public string ValueToReplacedForLabel { get; set; }
    }
    public class BarcodeGenerationLogic
    {
        /// <summary>
        /// Entity definitions that are searched by Id for every pattern entry.
        /// </summary>
        List<BarcodeEntities> lstBarcodeEntities;
        public BarcodeGenerationLogic(List<BarcodeEntities> lstdata)
        {
            lstBarcodeEntities = lstdata;
        }
        /// <summary>
        /// Returns the barcode; a null or empty pattern list gives an empty string and an empty
        /// display text.
        /// </summary>
        public string GenerateBarcode(List<BarcodeBoxPatternDetail> lstBarcodeBoxPatternDetail, out StringBuilder strToDisplay)
        {
            string strBarcode = string.Empty;
            strToDisplay = new StringBuilder();
            if (lstBarcodeBoxPatternDetail != null && lstBarcodeBoxPatternDetail.Count > 0)
            {
                BarcodeBoxPatternDetail objBarcodeBoxPatternDetail = null;
                for (int index = 0; index < lstBarcodeBoxPatternDetail.Count; index++)
                {
                    objBarcodeBoxPatternDetail = lstBarcodeBoxPatternDetail[index];
                    // Entries whose EntityId matches no entity are skipped; when Ids repeat, the
                    // first matching entity supplies the values.
                    if (lstBarcodeEntities.Exists(x => x.Id == objBarcodeBoxPatternDetail.EntityId))
                    {
                        if (objBarcodeBoxPatternDetail.includeInBarcode)
                            strBarcode += lstBarcodeEntities.Where(x => x.Id == objBarcodeBoxPatternDetail.EntityId).Select(x => x.prefixhidden + x.ValueToReplaced).FirstOrDefault();
                        if (objBarcodeBoxPatternDetail.inCludeInText)
                        {
                            // No break is written before the entry at index 0, even if its
                            // lineBreak flag is set.
                            if (objBarcodeBoxPatternDetail.lineBreak && index > 0)
                            {
                                strToDisplay.AppendLine("<br/>");
                            }
                            // AppendLine adds a newline after each display line, so the text holds
                            // both newlines and any <br/> markers.
                            strToDisplay.AppendLine(lstBarcodeEntities.Where(x => x.Id == objBarcodeBoxPatternDetail.EntityId).Select(x => x.prefix + x.ValueToReplacedForLabel).FirstOrDefault());
                        }
                    }
                }
            }
            return strBarcode;
        }
    }


}
