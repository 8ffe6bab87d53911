/*
 * Holds the registry paths and the routines the menu calls to probe HTTPS connections and to read
 * or write TLS-related registry values for the .NET Framework and SCHANNEL. The request methods
 * read their target from the static _httpsTestUrl, which the caller must assign first. TestURL
 * forces each protocol in turn through the process-wide ServicePointManager.SecurityProtocol and
 * restores it afterwards. Reads use full paths with Registry.GetValue and colour each result green
 * or red against the expected value. Writes go through Registry.LocalMachine with relative paths,
 * after the protocol keys have been created. Request failures are printed and swallowed, while
 * registry failures are rethrown to the caller.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Globalization;

namespace Playground
{
    partial class Program
    {

        public Program()
        {
        }



        /// <summary>
        /// Target of the next request, shared by PerformRequest and PerformDefaultRequest. It is
        /// null until the menu assigns it, and each test reads whatever value was set last.
        /// </summary>
        private static string _httpsTestUrl;

        /// <summary>
        /// Full paths that begin with the hive name, the form Registry.GetValue expects. They are
        /// used only for reading.
        /// </summary>
        private static string _netFx4Wow64Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\.NetFramework\v4.0.30319";
        private static string _netFx4Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\.NetFramework\v4.0.30319";
        private static string _netFx2Wow64Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\.NETFramework\v2.0.50727";
        private static string _netFx2Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\.NETFramework\v2.0.50727";
        private static string _tls12ClientKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Client";
        private static string _tls12ServerKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Server";
        private static string _tls11ClientKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1\Client";
        private static string _tls11ServerKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1\Server";

        /// <summary>
        /// Paths relative to HKEY_LOCAL_MACHINE, as OpenSubKey and CreateSubKey expect. Used only
        /// for writing. Apart from the protocol parent keys, each names the same key as the read
        /// path whose name ends in Key instead of SubKey.
        /// </summary>
        private static string _netFx4Wow64SubKey = @"SOFTWARE\Wow6432Node\Microsoft\.NetFramework\v4.0.30319";
        private static string _netFx4SubKey = @"SOFTWARE\Microsoft\.NetFramework\v4.0.30319";
        private static string _netFx2Wow64SubKey = @"SOFTWARE\WOW6432Node\Microsoft\.NETFramework\v2.0.50727";
        private static string _netFx2SubKey = @"SOFTWARE\Microsoft\.NETFramework\v2.0.50727";
        private static string _tls12ClientSubKey = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Client";
        private static string _tls12ServerSubKey = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Server";
        /// <summary>
        /// Parent key of _tls12ClientSubKey and _tls12ServerSubKey, so it must be created before
        /// them.
        /// </summary>
        private static string _tls12SubKey = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2";
        private static string _tls11ClientSubKey = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1\Client";
        private static string _tls11ServerSubKey = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1\Server";
        private static string _tls11SubKey = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1";


        /// <summary>
        /// All the work happens inside Menu, and args is not read.
        /// </summary>
        private static void Main(string[] args)
        {
            Menu();
        }

        /// <summary>
        /// Each of the three requests overrides the global protocol setting, so the value found on
        /// entry is saved and put back once all three finish. PerformRequest catches every
        /// exception from its request, so the restore line is reached whether the requests succeed
        /// or fail.
        /// </summary>
        private static async Task TestURL()
        {
            var defaultProtocol = ServicePointManager.SecurityProtocol;
            await PerformRequest(SecurityProtocolType.Tls, "TLS 1.0");
            await PerformRequest(SecurityProtocolType.Tls11, "TLS 1.1");
            await PerformRequest(SecurityProtocolType.Tls12, "TLS 1.2");
            ServicePointManager.SecurityProtocol = defaultProtocol;
        }

        /// <summary>
        /// Reads the two framework values under each of the four framework keys, then
        /// DisabledByDefault and Enabled under the four protocol keys. It waits for a key so the
        /// results stay on screen until the menu clears it.
        /// </summary>
        private static async Task TestRegistry()
        {
            await CheckRegistry(_netFx4Wow64Key);
            await CheckRegistry(_netFx4Key);
            await CheckRegistry(_netFx2Wow64Key);
            await CheckRegistry(_netFx2Key);
            await CheckRegistryPlain(_tls12ClientKey);
            await CheckRegistryPlain(_tls12ServerKey);
            await CheckRegistryPlain(_tls11ClientKey);
            await CheckRegistryPlain(_tls11ServerKey);

            Console.WriteLine("\n\nPress any key return to menu.");
            Console.ReadKey();
        }

        /// <summary>
        /// FriendlyName only labels the output line, while protocol decides what the request may
        /// negotiate.
        /// </summary>
        private static async Task PerformRequest(SecurityProtocolType protocol, string FriendlyName)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // This is a global setting, so it is changed before the request that depends
                    // on it. TestURL puts the value it found back after its three requests.
                    ServicePointManager.SecurityProtocol = protocol;
                    // The response is not inspected. GetAsync throws only when the request cannot
                    // complete, so any response, whatever its status code, counts as a successful
                    // connection.
                    await httpClient.GetAsync(_httpsTestUrl);
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.WriteLine($"{FriendlyName}: connection successful.");
                }
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine($"{FriendlyName}: connection failed.");

                // Walks the InnerException chain. The do-while guarantees at least one message, so
                // Aggregate below never sees an empty sequence, on which it would throw.
                var errorMessages = new List<string>();
                do
                {
                    errorMessages.Add(e.Message);
                    e = e.InnerException;
                } while (e != null);

                // Distinct keeps the first occurrence of each message in order. For example,
                // messages A, B, A become A and B, joined as "A\n   >>> B". The prefix on the
                // print below then marks every line with "   >>> ".
                var error = errorMessages.Distinct().Aggregate((x, y) => $"{x}\n   >>> {y}");

                Console.ForegroundColor = ConsoleColor.Gray;
                Console.WriteLine($"   >>> {error}");
            }
        }

        /// <summary>
        /// Does not touch SecurityProtocol, so it tests the framework default.
        /// </summary>
        private static async Task PerformDefaultRequest()
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    await httpClient.GetAsync(_httpsTestUrl);
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.WriteLine($"Connection successful.");
                }
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine($"Connection failed.");

                // Same chain walk and formatting as in PerformRequest.
                var errorMessages = new List<string>();
                do
                {
                    errorMessages.Add(e.Message);
                    e = e.InnerException;
                } while (e != null);

                var error = errorMessages.Distinct().Aggregate((x, y) => $"{x}\n   >>> {y}");

                Console.ForegroundColor = ConsoleColor.Gray;
                Console.WriteLine($"   >>> {error}");
            }
        }

        /// <summary>
        /// Both values must equal 1 to print green. A missing value prints red, and the loop moves
        /// on to the next name.
        /// </summary>
        private static async Task CheckRegistry(string keyName)
        {
           
            string[] valueNames = {@"SchUseStrongCrypto", @"SystemDefaultTlsVersions"};
            foreach (var valueName in valueNames)
            {
                try
                {
                    // With a null default, both a missing value and a missing key give null, so
                    // both report as missing.
                    var val = Registry.GetValue(keyName, valueName, null);
                    if (val == null)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine($"{keyName}: {valueName} key missing");
                        Console.ForegroundColor = ConsoleColor.White;
                        continue;
                    }

                    // A DWORD comes back boxed as an int, so ToString gives its decimal form; for
                    // example, 1 becomes "1" and parses back to 1. A non-numeric value would make
                    // Parse throw, and the catch below rethrows it.
                    var value = int.Parse(val.ToString(), NumberStyles.Number);
                    if (value == 1)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine($"{keyName}: {valueName} key found, set to 1");
                        Console.ForegroundColor = ConsoleColor.White;
                        continue;
                    }

                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine($"{keyName}: {valueName} key found, set to {value}");
                    Console.ForegroundColor = ConsoleColor.White;
                    continue;
                }
                catch (Exception e)
                {
                    // Rethrows unchanged, so the exception ends the check and reaches the caller.
                    throw;
                }
            }
        }

        /// <summary>
        /// Checks the two protocol values in separate blocks with opposite expectations:
        /// DisabledByDefault is green only at 0, and Enabled only at 1.
        /// </summary>
        private static async Task CheckRegistryPlain(string keyName)
        {
            try
            {
                var val = Registry.GetValue(keyName, "DisabledByDefault", null);
                if (val == null)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine($"{keyName}: DisabledByDefault key missing");
                    Console.ForegroundColor = ConsoleColor.White;
                }
                else
                {
                    var value = int.Parse(val.ToString(), NumberStyles.Number);
                    if (value == 0)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine($"{keyName}: DisabledByDefault key found, set to {value}");
                        Console.ForegroundColor = ConsoleColor.White;
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine($"{keyName}: DisabledByDefault key found, set to {value}");
                        Console.ForegroundColor = ConsoleColor.White;
                    }

                }
            }
            catch (Exception e)
            {
                throw;
            }

            // Runs only if the DisabledByDefault block did not throw.
            try
            {
                var val = Registry.GetValue(keyName, "Enabled", null);
                if (val == null)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine($"{keyName}: Enabled key missing");
                    Console.ForegroundColor = ConsoleColor.White;
                }
                else
                {
                    var value = int.Parse(val.ToString(), NumberStyles.Number);
                    if (value == 1)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine($"{keyName}: Enabled key found, set to {value}");
                        Console.ForegroundColor = ConsoleColor.White;
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine($"{keyName}: Enabled key found, set to {value}");
                        Console.ForegroundColor = ConsoleColor.White;
                    }

                }
            }
            catch (Exception e)
            {
                throw;
            }

        }


        /// <summary>
        /// Writes value as a DWORD under both names in the key. OpenSubKey with true asks for write
        /// access. If the key is absent it returns null, SetValue then throws, and control lands in
        /// the catch.
        /// </summary>
        private static async Task SetRegistry(string keyName, int value)
        {
            string[] valueNames = { @"SchUseStrongCrypto", @"SystemDefaultTlsVersions" };
            foreach (var valueName in valueNames)
            {
                try
                {
                    var key = Registry.LocalMachine.OpenSubKey(keyName, true);
                    key.SetValue(valueName, value, RegistryValueKind.DWord);
                    key.Close();
                    Console.WriteLine(@"Registry set successful: {0}\{1} -> {2}", keyName, valueName, value);
                    Console.WriteLine(@"Reboot will be required for this setting to work." + "\n");
                }
                catch (Exception e)
                {
                    // After the prompt and a key press, the exception is rethrown, so nothing
                    // later in the caller runs.
                    Console.WriteLine("\n\nSetting failed. Do you have Run as Administrator priveleges?");
                    Console.ReadKey();
                    throw;
                }

            }
        }

        /// <summary>
        /// Opens the key only to learn whether it exists and closes the handle at once.
        /// CreateSubKey runs only when that open returned null, so an existing key and its values
        /// stay untouched.
        /// </summary>
        private static async Task CreateKeyTester(string keyname)
        {
            var key = Registry.LocalMachine.OpenSubKey(keyname, true);
            key?.Close();
            if (key == null)
            {

                try
                {

                    // CreateSubKey returns the created key already open, so it is closed right
                    // away. The values are written later through a fresh handle in
                    // SetRegistryPlain.
                    Registry.LocalMachine.CreateSubKey(keyname)?.Close();
              
                }
                catch (Exception e)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes one named DWORD into a key that must already exist, which is why the menu calls
        /// CreateKeyTester on these paths first.
        /// </summary>
        private static async Task SetRegistryPlain(string keyName, string valueName, int value)
        {
            {
                try
                {
                    // Same failure handling as SetRegistry: a null or inaccessible key leads to
                    // the prompt, a key press and a rethrow.
                    var key = Registry.LocalMachine.OpenSubKey(keyName, true);
                    key.SetValue(valueName, value, RegistryValueKind.DWord);
                    key.Close();
                    Console.WriteLine(@"Registry set successful: {0}\{1} -> {2}", keyName, valueName, value);
                    Console.WriteLine(@"Reboot will be required for this setting to work." + "\n");
                }
                catch (Exception e)
                {
                    Console.WriteLine("\n\nSetting failed. Do you have Run as Administrator priveleges?");
                    Console.ReadKey();
                    throw;
                }

            }
        }

    }
}
