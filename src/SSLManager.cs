/*
 * Wraps one SpreadsheetLight document together with the path it was loaded from or will be saved
 * to. LoadFrom or CreateFile must set that path before Save can write anything, and SaveAs changes
 * it. The search methods scan cells one at a time from index 1. Each reports either the matching
 * index or the first empty cell, which callers use as the next free slot.
 */
using System;
using SpreadsheetLight;
using System.IO;

namespace ChannelPointRecorder
{
    class SSLManager : IDisposable
    {
        /// <summary>
        /// The flag makes repeated Dispose calls harmless, because the document is released only on
        /// the first call.
        /// </summary>
        private bool _disposed;

        public SLDocument SL { get; set; }
        public String sfile { get; set; }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!(_disposed)) {
                if (disposing) {
                    SL.Dispose();
                }
                _disposed = true;
            }
        }

        public SSLManager()
        {
            SL = new SLDocument();
        }

        public SSLManager(SLDocument sl2)
        {
            SL = sl2;
        }

        /// <summary>
        /// A missing file leaves the empty document from the line above in place, because
        /// LoadFrom's result is not checked.
        /// </summary>
        public SSLManager(String fname)
        {
            SL = new SLDocument();
            LoadFrom(fname);
        }

        public bool LoadFrom(String fname)
        {
            // When the file is absent this returns false without touching the current document; a
            // file that exists but cannot be read throws.
            if (fname == null || File.Exists(fname) == false) { return false; }
            try {
                SL = new SLDocument(fname);
                sfile = fname;
            } catch (Exception ex) {
                throw ex;
            }
            return true;
        }

        public bool CreateFile(String fname, string sheetName)
        {
            // An existing path is refused so that workbook is not replaced here; nothing reaches
            // disk until Save.
            if (File.Exists(fname)) { return false; }
            try {
                SL = new SLDocument();
                SL.RenameWorksheet(SLDocument.DefaultFirstSheetName, sheetName);
                sfile = fname;
            } catch (Exception ex) {
                throw ex;
            }
            return true;
        }

        public bool Load()
        {
            if (sfile == null || File.Exists(sfile) == false) { return false; }
            LoadFrom(sfile);
            return true;
        }

        public bool Save()
        {
            if (sfile == null) { return false; }
            try {
                SL.SaveAs(sfile);
            } catch (Exception ex) {
                throw ex;
            }
            return true;
        }

        public bool SaveAs(String fname)
        {
            if (fname == null) { return false; }
            sfile = fname;
            return Save();
        }

        /// <summary>
        /// Matching is exact and case-sensitive. The scan stops at the first empty cell, so keys
        /// after a gap are not seen; when the key is absent, Index is that empty column.
        /// </summary>
        public IsFound SearchFromRowKey(int rowIndex, String key)
        {
            IsFound r = new IsFound(false, 0);
            if (rowIndex < 1) { return r; }

            int i = 1;

            while (true)
            {
                string k = SL.GetCellValueAsString(rowIndex, i);
                if (String.IsNullOrEmpty(k)) { break; }
                if (k.Equals(key)) { r.Found = true; r.Index = i; return r; }
                i++;
            }
            r.Index = i;
            return r;
        }

        public IsFound SearchEndFromRowKey(int rowIndex)
        {
            IsFound r = new IsFound(false, 0);
            // Found is false with Index 0 for a row below 1, and also when columns 1 through 10000
            // are all filled.
            if (rowIndex < 1) { return r; }

            int i = 1;
            do
            {
                string k = SL.GetCellValueAsString(rowIndex, i);
                if (String.IsNullOrEmpty(k)) { r.Found = true; r.Index = i; return r; }
                i++;
            } while (i <= 10000);
            return r;
        }

        public IsFound SearchFromColumnKey(int columnIndex, String key)
        {
            IsFound r = new IsFound(false, 0);
            if (columnIndex < 1) { return r; }

            int i = 1;

            while (true) {
                string k = SL.GetCellValueAsString(i, columnIndex);
                if (String.IsNullOrEmpty(k)) { break; }
                if (k.Equals(key)) { r.Found = true; r.Index = i; return r; }
                i++;
            }
            r.Index = i;
            return r;
        }


        /// <summary>
        /// The matching sheet is selected as a side effect, so later cell calls act on it; the name
        /// comparison is case-sensitive.
        /// </summary>
        public bool SearchWorkSheet(String sheetName)
        {
            foreach (String k in SL.GetSheetNames())
            {
                if (k.Equals(sheetName)) { SL.SelectWorksheet(k); return true; }
            }
            return false;
        }
    }
}
