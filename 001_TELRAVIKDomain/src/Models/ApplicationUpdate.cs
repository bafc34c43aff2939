/*
 * Holds an application's three-part version number together with its update metadata, and decides
 * whether another version is newer. The version comes either from explicit numbers or from an
 * assembly's file version. CheckNewUpdate compares the major part first, then medium, then minor.
 */
using TELRAVIK.Domain.Enums;
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TELRAVIK.Domain.Models
{
    public class ApplicationUpdate : Backup
    {
        public ApplicationUpdate() { }
        public ApplicationUpdate(int majorVersion, int mediumVersion, int minorVersion, ApplicationEnum applicationType, DateTime lastUpdate, int rememberLater)
        {
            MajorVersion = majorVersion;
            MediumVersion = mediumVersion;
            MinorVersion = minorVersion;
            ApplicationType = applicationType;
            LastUpdate = lastUpdate;
            RememberLater = rememberLater;
        }
        public ApplicationUpdate(Assembly assembly, ApplicationEnum applicationType, DateTime lastUpdate)
        {
            // pega a versao do programa criado
            var versionTempArray = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion.Split(new char[] { '.' });
            MajorVersion = Convert.ToInt32(versionTempArray[0]);
            MediumVersion = Convert.ToInt32(versionTempArray[1]);
            MinorVersion = Convert.ToInt32(versionTempArray[2]);
            ApplicationType = applicationType;
            LastUpdate = lastUpdate;
        }
        public int MajorVersion { get; set; }
        public int MediumVersion { get; set; }
        public int MinorVersion { get; set; }
        public ICollection<string> Lines { get; set; }
        public DateTime DownloadDate { get; set; }
        public ApplicationEnum ApplicationType { get; set; }
        public string FilePath { get; set; }
        public string URL { get; set; }
        public int RememberLater { get; set; }

        public string GetVersion()
        {
            // The three parts are passed to the localized format string in major, medium, minor
            // order.
            return String.Format(Resources.Languages.StringsWords.Version, MajorVersion, MediumVersion, MinorVersion);
        }

        /// <summary>
        /// Returns true only when newVersion is strictly newer. Current 1.4.9 against 1.5.0 passes
        /// the medium test, while equal versions fall through to false.
        /// </summary>
        public bool CheckNewUpdate(ApplicationUpdate newVersion)
        {
            // verifica se nao tem nenhuma update more recente
            if (this.MajorVersion < newVersion.MajorVersion)
            {
                return true;
            }
            if (this.MajorVersion == newVersion.MajorVersion && this.MediumVersion < newVersion.MediumVersion)
            {
                return true;
            }
            if (this.MajorVersion == newVersion.MajorVersion && this.MediumVersion == newVersion.MediumVersion && this.MinorVersion < newVersion.MinorVersion)
            {
                return true;
            }
            return false;
        }

    }
}
