/*
 * Runs the console menu loop and sends each numbered choice to the test and registry routines
 * declared with the rest of Program. Each choice's work runs inside Task.Run and is blocked on
 * with Wait, so the loop does not redraw until that work and its key prompt finish. The URL
 * choices share the static _httpsTestUrl with the request methods: each block assigns it and only
 * then awaits the method that reads it. Input that fails to parse or falls outside 1 to 5 keeps
 * the loop running, and only choice 5 ends it, which returns control to Main.
 */
using System;
using System.Threading.Tasks;

namespace Playground
{
        partial class Program
        {
            /// <summary>
            /// Returns only after choice 5. An exception thrown inside any of the Task.Run blocks
            /// comes out of Wait wrapped in an AggregateException and leaves this method, since
            /// nothing here catches it.
            /// </summary>
            internal static void Menu()
            {
                // Loop guard, set to true only by case 5.
                var selection = false;
                // Set when the input is rejected, so that the next pass leaves the message on
                // screen and draws the menu below it.
                var rejected = false;
                while (!selection)
                {
                    if (!rejected)
                    {
                        // Clearing wipes the previous screen, including the results of the last
                        // choice, so each choice waits for a key press before it breaks back to
                        // this loop.
                        Console.Clear();
                    }
                    rejected = false;
                    Console.WriteLine(@"TLS Tester: .NET 4.5");
                    Console.WriteLine();
                    Console.WriteLine(@"1. Check URL compatibility - Explicit protocols");
                    Console.WriteLine(@"2. Check URL compatibility - .NET default protocol");
                    Console.WriteLine(@"3. Check Registry settings");
                    Console.WriteLine(@"4. Set Registry settings");
                    Console.WriteLine(@"5. Exit");
                    int value;
                    // TryParse with its default style accepts surrounding spaces and a leading
                    // sign, so " 3 " or "+3" both select 3. Text such as "3a" goes to the Bad
                    // selection branch.
                    if (Int32.TryParse(Console.ReadLine(), out value))
                    {
                        // Range check for the five entries. For example, 0 or 6 parses but lands
                        // in the else branch with the range message.
                        if (value > 0 & value < 6)
                        {

                            switch (value)
                            {
                                //URL Test
                                case 1:
                                    // The three URLs are tested in sequence. Each assignment to
                                    // _httpsTestUrl must come before the await, because TestURL
                                    // reads the field rather than taking a parameter. Green
                                    // applies to the URL line, and PerformRequest switches to
                                    // White for each result.
                                    Task.Run(async () =>
                                    {
                                        Console.WriteLine("---------------------------------------------------");
                                        Console.ForegroundColor = ConsoleColor.Green;
                                        _httpsTestUrl = "https://na.connect.service.example";
                                        Console.Write(@"URL: {0}", _httpsTestUrl);
                                        Console.WriteLine();
                                        // ConfigureAwait(false) lets the rest of the lambda resume
                                        // on any thread-pool thread, and the console calls that
                                        // follow do not depend on which thread runs them.
                                        await TestURL().ConfigureAwait(false);
                                        Console.WriteLine("---------------------------------------------------");
                                        Console.ForegroundColor = ConsoleColor.Green;
                                        _httpsTestUrl = "https://ca.connect.service.example";
                                        Console.Write(@"URL: {0}", _httpsTestUrl);
                                        Console.WriteLine();
                                        await TestURL().ConfigureAwait(false);
                                        Console.WriteLine("---------------------------------------------------");
                                        Console.ForegroundColor = ConsoleColor.Green;
                                        _httpsTestUrl = "https://alt.connect.service.example";
                                        Console.Write(@"URL: {0}", _httpsTestUrl);
                                        Console.WriteLine();
                                        await TestURL().ConfigureAwait(false);
                                    Console.WriteLine("\n\nPress any key return to menu.");
                                    Console.ReadKey();
                     
                                    }
                                    ).Wait();
                                    // Reached only after the key press inside the task, since Wait
                                    // blocks until the lambda completes.
                                    break;

                                //URL Test - default protocol
                                case 2:
                                // Same URL sequence as case 1, but each URL gets a single request
                                // using whatever protocol ServicePointManager currently holds,
                                // instead of one request per forced protocol.
                                Task.Run(async () =>
                                {
                                    Console.WriteLine("---------------------------------------------------");
                                    Console.ForegroundColor = ConsoleColor.Green;
                                    _httpsTestUrl = "https://na.connect.service.example";
                                    Console.Write(@"URL: {0}", _httpsTestUrl);
                                    Console.WriteLine();
                                    await PerformDefaultRequest().ConfigureAwait(false);
                                    Console.WriteLine("---------------------------------------------------");
                                    Console.ForegroundColor = ConsoleColor.Green;
                                    _httpsTestUrl = "https://ca.connect.service.example";
                                    Console.Write(@"URL: {0}", _httpsTestUrl);
                                    Console.WriteLine();
                                    await PerformDefaultRequest().ConfigureAwait(false);
                                    Console.WriteLine("---------------------------------------------------");
                                    Console.ForegroundColor = ConsoleColor.Green;
                                    _httpsTestUrl = "https://alt.connect.service.example";
                                    Console.Write(@"URL: {0}", _httpsTestUrl);
                                    Console.WriteLine();
                                    await PerformDefaultRequest().ConfigureAwait(false);

                                    Console.WriteLine("\n\nPress any key return to menu.");
                                    Console.ReadKey();
                                }
                                ).Wait();
                                    break;


                                //Registry Test
                                case 3:
                                // No key prompt follows here, because TestRegistry waits for a key
                                // itself before its task completes.
                                Task.Run(async () =>
                                {
                                    //Registry Test
                                    await TestRegistry().ConfigureAwait(false);
                                }
                                    ).Wait();

                           
                                    break;

                                //Registry Set
                                case 4:
                                // Order matters. The four framework keys get their two values
                                // first, then the protocol keys are created if missing, and only
                                // then are values written into the Client and Server keys, since
                                // SetRegistryPlain opens an existing key and does not create one.
                                Task.Run(async () =>
                                {
                                    // Each call writes SchUseStrongCrypto and
                                    // SystemDefaultTlsVersions as DWORD 1 under the given key. A
                                    // failure prompts, waits for a key and rethrows, so the later
                                    // calls in this block do not run.
                                    await SetRegistry(_netFx4Wow64SubKey, 1).ConfigureAwait(false);
                                    await SetRegistry(_netFx4SubKey, 1).ConfigureAwait(false);
                                    await SetRegistry(_netFx2Wow64SubKey, 1).ConfigureAwait(false);
                                    await SetRegistry(_netFx2SubKey, 1).ConfigureAwait(false);
                                
                                    // Parents come before their Client and Server children. A key
                                    // that already exists is left as it is.
                                    await CreateKeyTester(_tls12SubKey);
                                    await CreateKeyTester(_tls12ClientSubKey);
                                    await CreateKeyTester(_tls12ServerSubKey);
                                    await CreateKeyTester(_tls11SubKey);
                                    await CreateKeyTester(_tls11ClientSubKey);
                                    await CreateKeyTester(_tls11ServerSubKey);

                                    // Only the Client and Server subkeys receive values. The
                                    // parent keys _tls12SubKey and _tls11SubKey stay empty.
                                    await SetRegistryPlain(_tls12ClientSubKey, "DisabledByDefault", 0).ConfigureAwait(false);
                                    await SetRegistryPlain(_tls12ClientSubKey, "Enabled", 1).ConfigureAwait(false);
                                    await SetRegistryPlain(_tls12ServerSubKey, "DisabledByDefault", 0).ConfigureAwait(false);
                                    await SetRegistryPlain(_tls12ServerSubKey, "Enabled", 1).ConfigureAwait(false);
                                    await SetRegistryPlain(_tls11ClientSubKey, "DisabledByDefault", 0).ConfigureAwait(false);
                                    await SetRegistryPlain(_tls11ClientSubKey, "Enabled", 1).ConfigureAwait(false);
                                    await SetRegistryPlain(_tls11ServerSubKey, "DisabledByDefault", 0).ConfigureAwait(false);
                                    await SetRegistryPlain(_tls11ServerSubKey, "Enabled", 1).ConfigureAwait(false);

                                }
                                    ).Wait();
                                    // Unlike case 3, this prompt sits outside the task and runs
                                    // after Wait has returned.
                                    Console.WriteLine("\n\nPress any key return to menu.");
                                    Console.ReadKey();
                                    break;

                                case 5:
                                   
                                    // Ends the loop after the current pass. Nothing else runs
                                    // afterwards, so Menu returns to Main and the program
                                    // finishes.
                                    selection = true;
                                    break;

                            }

                        }
                        else
                        {
                            rejected = true;
                            Console.WriteLine("\nThe selection has to be between 1 and 5, please re-enter your selection");
                        }
                    }
                    else
                    {
                        // Also reached on empty input, since TryParse fails on an empty line. The
                        // next loop pass keeps this message on screen.
                        rejected = true;
                        Console.WriteLine("Bad selection");
                    }
                }
            }
        }
    }
