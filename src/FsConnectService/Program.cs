/*
 * Starts the service. It initializes the simulator link, then self-hosts the Web API on port 7788
 * on every interface with JSON-only output and attribute routes. It prints the machine's IPv4
 * addresses for LAN clients and keeps running until ENTER is pressed. A failure to bind the port
 * is printed, but the process still waits for ENTER.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using System.Web.Http;
using System.Web.Http.SelfHost;

namespace FsConnectService
{
    class Program
    {
       
        static void Main(string[] args)
        {
            // Reading Locale here runs its static constructor, which fixes the language for the
            // whole run.
            Console.Title = Locale.Get("Title");

            // 初始化模拟器
            MsfsManager.Instance.Init();
            
            // 监听所有网卡 (0.0.0.0)，允许局域网设备访问
            var config = new HttpSelfHostConfiguration("http://0.0.0.0:7788");
            // 强制移除 XML 序列化器，只保留 JSON 处理
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            // Enables the Route attributes on PlaneController; without this call its endpoints
            // would have no routes.
            config.MapHttpAttributeRoutes();

            using (var server = new HttpSelfHostServer(config))
            {
                try
                {
                    // Blocks until the listener is open. On Windows, binding a wildcard address
                    // usually needs administrator rights or a URL reservation, hence the hint in
                    // the catch.
                    server.OpenAsync().Wait();
                    PrintHeader();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: Please run as Administrator to bind port 7788. " + ex.GetBaseException().Message);
                }

                
                Console.WriteLine("\n" + Locale.Get("Exit"));
                // ReadLine holds the process open, and leaving the using block afterwards disposes
                // the server and stops listening.
                Console.ReadLine();
            }
            
            // 强制移除 XML 序列化器，只保留 JSON 处理
            config.Formatters.Remove(config.Formatters.XmlFormatter);
        }
        /// <summary>
        /// Lists the IPv4 addresses of interfaces that are up, are not loopback, and whose
        /// lowercased description contains none of vmware, virtual, wsl or hyper-v. For example, a
        /// "Hyper-V Virtual Ethernet Adapter" is skipped. IPv6 addresses of the kept interfaces are
        /// not printed.
        /// </summary>
        private static void PrintHeader()
        {
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("===============================================");
            Console.WriteLine("   " + Locale.Get("Title"));
            Console.WriteLine("===============================================");
            Console.ResetColor();

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(" [TIP] Keep this window open to maintain data connection.");
            Console.ResetColor();

            // 控制台打印访问信息
            Console.WriteLine("\nYour ip address:");
            
            bool foundIp = false;

            // 【严格物理过滤：仅限真实网卡 IP】
            // 过滤目标：排除 VMware, Virtual, WSL, Hyper-V 及回环端口数据。
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                string lowerDesc = ni.Description.ToLower();

                // 条件 1：必须处于运行联通状态，且不是回环或虚拟网卡
                bool isHardwareUp = ni.OperationalStatus == OperationalStatus.Up &&
                                   (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback) &&
                                   !lowerDesc.Contains("vmware") &&
                                   !lowerDesc.Contains("virtual") &&
                                   !lowerDesc.Contains("wsl") &&
                                   !lowerDesc.Contains("hyper-v");

                if (isHardwareUp)
                {
                    foreach (UnicastIPAddressInformation addr in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // The color stays green across addresses until the ResetColor after
                            // the loop.
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.WriteLine($"{addr.Address}");
                            foundIp = true;
                        }
                    }
                }
            }

            // Shown only when no interface passed the filter with an IPv4 address.
            if (!foundIp)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("  " + Locale.Get("NoIp"));
            }

            Console.ResetColor();
            Console.WriteLine("\n-----------------------------------------------");
        }
    }
}
