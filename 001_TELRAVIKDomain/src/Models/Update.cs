/*
 * Abstract Backup subtype holding a version number, text lines, a download date and text.
 * Subclasses give its name and decide, through CheckNewUpdate, whether another Update counts as
 * new.
 */
using System;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Models
{
    public abstract class Update : Backup
    {
        public int MatrizVersion { get; set; }

        public ICollection<string> Lines { get; set; }

        public DateTime DownloadDate { get; set; }

        public String Text { get; set; }

        public abstract String GetName();

        public abstract bool CheckNewUpdate(Update newVersion);

    }
}
