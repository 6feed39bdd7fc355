/*
 * Persists the current serial in a shared application-data folder using two files: plain text for
 * values without a slash, and an encrypted, JSON-encoded file for values that contain one.
 * SaveSerial chooses the file by that slash, and GetSerial reads the plain file first and falls
 * back to decrypting the other.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using ElreNix.Interfaces;
using ElreNix.Interfaces.Services;
using ElreNix.Model.Storing;
using ElreNix.Services.DataProtectionsManager;
using Newtonsoft.Json;


namespace ElreNix.Services.SerialRepository
{
   public class SerialRepository: ISerialRepository
   {
       private readonly IDataProtectionService dataProtectionService;
       private readonly string filePath;
       private readonly string fileCredentialsPath;

       /// <summary>
       /// Creates the "i3LM" folder under CommonApplicationData on first use; both file paths point
       /// into it.
       /// </summary>
       public SerialRepository()
       {
           dataProtectionService = new DataProtectionManager();
           string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "i3LM");

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                filePath = Path.Combine(folder, "serial.dat");
                fileCredentialsPath = Path.Combine(folder, "credentials.dat");

        }

       /// <summary>
       /// The file is deleted first because FileMode.OpenOrCreate does not truncate, so shorter new
       /// content would otherwise leave old bytes at the end.
       /// </summary>
       public FileStream OpenOrCreateStream()
       {
           if (File.Exists(fileCredentialsPath))
           {
               File.Delete(fileCredentialsPath);
           }
           return new FileStream(this.fileCredentialsPath, FileMode.OpenOrCreate);
       }

        public FileStream OpenStream()
       {
           return new FileStream(this.fileCredentialsPath, FileMode.Open);
       }

       public  void SaveSerial(string serial)
        {
            // Example: "ABC-123" is written in plain form to serial.dat and leaves the credentials
            // file as it is, while "user/pass" replaces only the credentials file. An empty string
            // blanks both files, and a null serial throws here.
            if (!serial.Contains("/"))
            {
                File.WriteAllText(filePath, serial);

                if (serial == "")
                {
                    using (var stream = OpenOrCreateStream())
                    {
                        var serializedData = SerializeData(serial);
                        dataProtectionService.EncyptData(serializedData, stream);
                    }
                }
            }
            else
            {
                using (var stream = OpenOrCreateStream())
                {
                    var serializedData = SerializeData(serial);
                    dataProtectionService.EncyptData(serializedData, stream);
                }

            }
        }

        private string  DeserializeData(string serialInfo)
        {
            return JsonConvert.DeserializeObject<string>(serialInfo);
        }

        private string  SerializeData(string serialInfo)
        {
            return JsonConvert.SerializeObject(serialInfo);
        }

        /// <summary>
        /// Returns "" when neither file exists. A non-empty plain serial wins even when credentials
        /// are also stored; otherwise the credentials file is decrypted and deserialized, and any
        /// failure along the way, including a missing file, yields "".
        /// </summary>
        public string GetSerial()
        {
            if (!File.Exists(this.filePath) && !File.Exists(this.fileCredentialsPath))
            {
                return "";
            }

            string result = "";
            if (File.Exists(this.filePath))
            {
                result = File.ReadAllText(filePath);
            }

            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            try
            {
                using (var stream = OpenStream())
                {
                    var decryptedData = dataProtectionService.DecryptData(stream);

                    if (string.IsNullOrEmpty(decryptedData))
                    {
                        result = "";
                    }
                    else
                    {
                        try
                        {
                            result = DeserializeData(decryptedData);
                        }
                        catch (Exception)
                        {
                            result = "";
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                result = "";

            }
            catch (Exception)
            {
                result = "";

            }

            return result;
        }
    }
}
