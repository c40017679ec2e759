using System;
using MelraVio;

namespace MelraVio.Example
{
    /// <summary>
    /// A caller's part: log on through the route App.config names, query a business object, print the answer, log off
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: MelraVio.Example <BusinessObject> <XmlIn>");
                return 1;
            }
            using (GlobalInstance global = new GlobalInstance("0", "", ""))
            {
                global.SetOperatorDetails("ADMIN", "", "", "A", "");
                Console.WriteLine(global.Query(args[0], args[1]));
            }
            return 0;
        }
    }
}
