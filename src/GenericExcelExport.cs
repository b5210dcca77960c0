/*
 * Builds an .xlsx in memory with EPPlus, saves it as folder/FileName.xlsx, then streams that saved
 * file to the browser as an attachment through the current HTTP response and ends the response.
 * Column k of dt takes its format from DataType[k] and its width from ColumnSize[k], so both
 * arrays need at least as many entries as dt has columns.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using OfficeOpenXml;

namespace BusinessLogicLayer
{
    public class GenericExcelExport
    {
        // Writes the header lines, the column names and the rows (DataType: V text, I whole number,
        // D number with two decimals; widths from ColumnSize) to folder/FileName.xlsx and sends it.
        public void ExportToExcel(string[] DataType, string[] CellWidth, string[] ColumnSize, DataTable dt, string folder, string version, string FileName, string[] Header, string[] Footer)
        {
            string path = Path.Combine(folder, FileName + ".xlsx");
            using (ExcelPackage package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Sheet1");
                // With two Header lines they fill A1 and A2, the column names go on row 3, and the
                // row++ before each data row puts the first data row on row 4.
                int row = 1;
                foreach (string line in Header) sheet.Cells[row++, 1].Value = line;
                for (int col = 0; col < dt.Columns.Count; col++)
                {
                    sheet.Cells[row, col + 1].Value = dt.Columns[col].ColumnName;
                    sheet.Column(col + 1).Width = Convert.ToDouble(ColumnSize[col]);
                }
                foreach (DataRow dr in dt.Rows)
                {
                    row++;
                    for (int col = 0; col < dt.Columns.Count; col++)
                    {
                        if (dr[col] == DBNull.Value) continue;
                        ExcelRange cell = sheet.Cells[row, col + 1];
                        if (DataType[col] == "V")
                        {
                            cell.Value = dr[col].ToString();
                            continue;
                        }
                        // Any type other than "V" goes through Convert.ToDecimal, so non-numeric
                        // text throws here; "0.00" only rounds the display, e.g. 12.345 shows as
                        // 12.35.
                        cell.Value = Convert.ToDecimal(dr[col]);
                        cell.Style.Numberformat.Format = DataType[col] == "I" ? "0" : "0.00";
                    }
                }
                package.SaveAs(new FileInfo(path));
            }
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            response.AddHeader("Content-Disposition", "attachment; filename=" + FileName + ".xlsx");
            response.TransmitFile(path);
            // End stops the rest of the page by throwing ThreadAbortException; the saved file
            // stays in folder.
            response.End();
        }
    }
}
