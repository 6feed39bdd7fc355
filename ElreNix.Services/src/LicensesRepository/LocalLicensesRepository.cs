/*
 * Stores all licences as one encrypted JSON list in the shared program data folder. Until
 * something is edited, every read loads the file again. The first AddNew, Update or Delete loads
 * the list into changes, and later edits keep working on that same list. SaveChanges writes the
 * whole list back and drops it, so the next read goes to the file again. A static lock stops reads
 * and writes of the file from overlapping between instances in one process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElreNix.Interfaces;
using ElreNix.Model;
using ElreNix.Model.Messaging.Base;
using ElreNix.Model.Storing;
using ElreNix.Services.DataProtectionsManager;
using Newtonsoft.Json;

namespace ElreNix.Services.LicensesRepository
{
    /// <summary>
    /// The stored licences, encrypted in the data folder. Reads see the file as it is now, so every
    /// instance sees what another saved; changes wait in memory until SaveChanges writes them.
    /// A licence is keyed by its client id and secret.
    /// </summary>
    public class LocalLicensesRepository : ILocalLicensesRepository
    {
        /// <summary>
        /// It is static because every instance opens the same file.
        /// </summary>
        private static readonly object FileLock = new object();
        private readonly IDataProtectionService dataProtectionService = new DataProtectionManager();
        private readonly string filePath;
        /// <summary>
        /// Null means no edits are pending. From the first edit until SaveChanges it holds the
        /// loaded list.
        /// </summary>
        private List<LicenseInformation> changes;

        public LocalLicensesRepository()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.DataFolderName);
            Directory.CreateDirectory(folder);
            filePath = Path.Combine(folder, "licenses.dat");
        }

        /// <summary>
        /// The list is loaded once and kept, so successive edits add up. GetAllLicenseInformations
        /// does not go through here, so reading alone never starts pending edits.
        /// </summary>
        private List<LicenseInformation> Changes => changes ?? (changes = Load());

        public LicenseInformation GetByClientIdAndSecret(string clientId, string clientSecret)
        {
            return GetAllLicenseInformations().FirstOrDefault(l => l.ClientId == clientId && l.ClientSecret == clientSecret);
        }

        public List<LicenseInformation> GetAllLicenseInformations()
        {
            // With edits pending this returns that same list, so the caller sees the unsaved edits
            // and can change them.
            return changes ?? Load();
        }

        public ICollection<BaseLicenseInfoGUI> GetGuiLicenseInformations()
        {
            return GetAllLicenseInformations().Select(l => new BaseLicenseInfoGUI
            {
                ClientId = l.ClientId,
                ClientSecret = l.ClientSecret,
                SerialNumber = l.SerialNumber,
                ValidUntil = l.ValidUntil,
                ValidForUpdatesUntil = l.ValidForUpdatesUntil
            }).ToList();
        }

        /// <summary>
        /// Replaces a stored licence with the same client id and secret.
        /// </summary>
        public void AddNew(LicenseInformation license)
        {
            // Deleting first keeps at most one entry per key, and the new licence goes to the end
            // of the list.
            Delete(license.ClientId, license.ClientSecret);
            Changes.Add(license);
        }

        public void Update(LicenseInformation license)
        {
            // Without a match the list stays as it is; Update never adds an entry.
            var index = Changes.FindIndex(l => l.ClientId == license.ClientId && l.ClientSecret == license.ClientSecret);
            if (index >= 0)
            {
                Changes[index] = license;
            }
        }

        public void Delete(string clientId, string clientSecret)
        {
            // Every match is removed, so duplicates with the same key all go.
            Changes.RemoveAll(l => l.ClientId == clientId && l.ClientSecret == clientSecret);
        }

        public void SaveChanges()
        {
            // Without pending edits nothing is written, so a repository that has only read leaves
            // the file untouched.
            if (changes == null)
            {
                return;
            }

            lock (FileLock)
            {
                // FileMode.Create truncates the existing file, so the saved list replaces the old
                // contents entirely.
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    dataProtectionService.EncyptData(JsonConvert.SerializeObject(changes), stream);
                }
            }

            // Clearing the list makes later reads and edits load the file again, including what
            // other instances have saved since.
            changes = null;
        }

        private List<LicenseInformation> Load()
        {
            lock (FileLock)
            {
                // A missing file reads as an empty list, and the first save creates the file.
                if (!File.Exists(filePath))
                {
                    return new List<LicenseInformation>();
                }

                using (var stream = File.OpenRead(filePath))
                {
                    return JsonConvert.DeserializeObject<List<LicenseInformation>>(dataProtectionService.DecryptData(stream));
                }
            }
        }
    }
}
