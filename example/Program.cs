using System;
using System.Text;

namespace SLMessageRemote2.Example
{
    // Does the host program's part: creates SLMSLocalService, starts it, then runs one
    // ISLMSLocalService call for each command line read from standard input.
    class Program
    {
        static string Code(int hr)
        {
            if (hr == HR.S_OK)
                return "S_OK";
            if (hr == HR.E_FAIL)
                return "E_FAIL";
            return String.Format("0x{0:X8}", hr);
        }

        static int Main()
        {
            ISLMSLocalService service = new SLMSLocalService();
            int hr = service.InitService();
            Console.WriteLine("InitService {0}", Code(hr));
            if (hr != HR.S_OK)
                return 1;

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, 3);
                string server = words.Length > 1 ? words[1] : null;
                string rest = words.Length > 2 ? words[2] : String.Empty;
                int ok, count;
                string list;
                byte[] message;
                try
                {
                    switch (words[0])
                    {
                        case "connect":
                            Console.WriteLine(Code(service.Connect(server)));
                            break;
                        case "disconnect":
                            Console.WriteLine(Code(service.Disconnect(server)));
                            break;
                        case "send":
                            hr = service.Send(out ok, server, Encoding.UTF8.GetBytes(rest));
                            Console.WriteLine("{0} ok={1}", Code(hr), ok);
                            break;
                        case "count":
                            hr = service.GetMessagesCount(out count);
                            Console.WriteLine("{0} count={1}", Code(hr), count);
                            break;
                        case "read":
                            hr = service.GetMessageText(out ok, out message);
                            Console.WriteLine("{0} ok={1} {2}", Code(hr), ok, message == null ? "" : Encoding.UTF8.GetString(message));
                            break;
                        case "remotes":
                            hr = service.GetRemotesCount(out count);
                            Console.WriteLine("{0} remotes={1}", Code(hr), count);
                            break;
                        case "check":
                            hr = service.CheckSoftwareId(server, UInt32.Parse(rest), out ok);
                            Console.WriteLine("{0} enabled={1}", Code(hr), ok);
                            break;
                        case "folders":
                            hr = service.GetFoldersList(server, rest, out list);
                            Console.WriteLine("{0} {1}", Code(hr), list.Replace('\n', ';'));
                            break;
                        case "files":
                            int cut = rest.LastIndexOf(' ');
                            hr = service.GetFilesList(server, rest.Substring(0, cut), rest.Substring(cut + 1), out list);
                            Console.WriteLine("{0} {1}", Code(hr), list.Replace('\n', ';'));
                            break;
                        case "mkdir":
                            Console.WriteLine(Code(service.CreateFolder(server, rest)));
                            break;
                        default:
                            Console.WriteLine("unknown command '{0}'", words[0]);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: {0}", e.Message);
                }
            }

            Console.WriteLine("ReleaseService {0}", Code(service.ReleaseService()));
            return 0;
        }
    }
}
