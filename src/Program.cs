/*
 * Logs one use of a named reward by a user as a date in an Excel workbook in the working
 * directory. Main decodes three Base64 arguments, loads or creates the workbook, and selects or
 * adds the reward's sheet. It then finds or appends the user's row, writes today's date in that
 * row's first free column, and saves. Column 1 holds the user name, column 2 a count, and columns
 * 3 onward the dates.
 */
using System;
using System.IO;
using System.Text;
using SpreadsheetLight;

namespace ChannelPointRecorder
{
    internal class Program
    {
        static string saveFileName = "ChannelRewardsLog.xlsx";

        static void Main(string[] args)
        {
            if (args.Length < 3) {
                WriteError("NEED 3 ARGS: username, rewardname, and optionaltext, " +
                    "which are encoded by base64");
                return;
            }
            using (SSLManager xlsx = new SSLManager()) {
                try {
                    // Invalid Base64 makes Decode throw, and the catch below logs it.
                    CPRBase64 b = new CPRBase64();
                    string userName = b.Decode(args[0]);
                    string rewardName = b.Decode(args[1]);
                    string text = b.Decode(args[2]); // Not used yet

                    if (userName.Length < 1 || rewardName.Length < 1) {
                        WriteError("NEED NAME OF USER AND REWARD");
                        return;
                    }

                    // Load or Create File
                    if (xlsx.LoadFrom(saveFileName) == false) {
                        // A new workbook's default sheet is renamed to this reward, so the sheet
                        // search below finds it and fills its empty first row.
                        if (xlsx.CreateFile(saveFileName, rewardName) == false) {
                            WriteError("FILE CREATE ERROR: cannot create the file \"" + saveFileName + "\"");
                            return;
                        }
                    }

                    // Search or Create WorkSheet

                    int row = 0;
                    int col = 0;

                    if (xlsx.SearchWorkSheet(rewardName) == false) {
                        // Create Sheet
                        // A name the workbook refuses (too long, or differing only in case from
                        // another sheet) must not fall through to the sheet selected before.
                        if (xlsx.SL.AddWorksheet(rewardName) == false) {
                            throw new Exception("SHEET CREATE ERROR: cannot create the sheet \"" + rewardName + "\"");
                        }
                        xlsx.SL.SelectWorksheet(rewardName);
                        // Insert names
                        row = 1;
                        // A new sheet's first row gets the name, a count of 1 and, in column 3,
                        // the date.
                        col = 3;
                        xlsx.SL.SetCellValue(1, 1, userName);
                        xlsx.SL.SetCellValue(1, 2, 1);
                    } else {
                        // Search or Create User
                        IsFound isf = xlsx.SearchFromColumnKey(1, userName);
                        if (isf.Found) {
                            // Found User Name
                            row = isf.Index;
                            // Search End
                            IsFound isf2 = xlsx.SearchEndFromRowKey(row);
                            if (isf2.Found == false) {
                                throw new Exception("COLUMN INDEX OVERFLOW: column index should be less than 10000. clean up the file: " + saveFileName);
                            }
                            // Insert a new date
                            col = isf2.Index;
                            // With dates in columns 3 and 4 the first free column is 5, so the
                            // count becomes 5 - 2 = 3 and the new date goes in column 5.
                            xlsx.SL.SetCellValue(row, 2, isf2.Index - 2);
                        } else {
                            // Not Found
                            // Create User
                            row = isf.Index;
                            col = 3;
                            xlsx.SL.SetCellValue(row, 1, userName);
                            xlsx.SL.SetCellValue(row, 2, 1);
                        }
                    }
                    
                    // Record Date
                    if (row != 0 && col != 0) {
                        xlsx.SL.SetCellValue(row, col, DateTime.Now, "yyyy/MM/dd");
                        xlsx.SL.SetCellStyle(row, col,
                            new SLStyle() { FormatCode = "yy/MM/dd" });
                    } else {
                        throw new Exception("CELL NOT FOUND: cannot find the cell");
                    }

                    // Save
                    xlsx.Save();
                } catch (Exception ex) {
                    // Any failure skips Save, so the file on disk stays as it was.
                    WriteError(ex.Message + " : " + ex.StackTrace);
                } finally {
                    xlsx.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes to stderr, then appends the line to error.log in the working directory; if that
        /// fails, only the failure's message also reaches stderr.
        /// </summary>
        private static void WriteError(string msg)
        {
            Console.Error.WriteLine(msg);
            try {
                using (StreamWriter w = new StreamWriter("error.log", true, 
                        Encoding.UTF8)) {
                    w.WriteLine(msg);
                    w.Close();
                    w.Dispose();
                }
            } catch (Exception ex) {
                Console.Error.WriteLine(ex.Message);
            }
        }
    }
}
