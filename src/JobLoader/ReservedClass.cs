/*
 * Turns an alias word into a value string, matching case-insensitively. "id" reads a username
 * value from a LocalMachine registry key, "date" and "time" give digit strings built from the
 * current local clock, and anything else gives an empty string.
 */
using System;
using Microsoft.Win32;

namespace JobLoader
{
    /// <summary>
    /// The ReservedClass object
    /// </summary>
    class ReservedClass
    {
        public string ExchangeAlias(string strAlias)

        {
            // Lowercasing means "ID" or "Id" also match; a null alias throws here, outside the
            // try.
            if (strAlias.ToLower()=="id")
            {
                // A missing key makes OpenSubKey return null, so GetValue throws and the catch
                // returns "".
                try
                {
                    Microsoft.Win32.RegistryKey OperatorRegistry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\DORDARIO\\ActiveSecurity");
                    string strOperator = (String)OperatorRegistry.GetValue("username");
                    OperatorRegistry.Close();

                    return strOperator;
                }
                catch
                { return ""; }
            }
            else if (strAlias.ToLower() == "date")
            {
                System.DateTime localDateTime = DateTime.Now;
                
                localDateTime = localDateTime.ToLocalTime();
                // Format "00" pads to at least two digits, so month 3 and day 5 give "03" and
                // "05", after the full four-digit year.
                return localDateTime.Year.ToString("00") + localDateTime.Month.ToString("00") + localDateTime.Day.ToString("00");
            }
            else if (strAlias.ToLower() == "time")
            {
                System.DateTime localDateTime = DateTime.Now.ToLocalTime();
                // For example, 9:05:07 becomes "090507".
                return localDateTime.Hour.ToString("00") + localDateTime.Minute.ToString("00") + localDateTime.Second.ToString("00");
            }
            else
            {
                return "";
            }
        }
    }
}
