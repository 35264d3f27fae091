using System;
using System.IO;
using Ease.Helpers;
using welneZa.Base;

namespace Example
{
    /// <summary>
    /// Example.exe page.html [uid pass]: prints the tag structure of an HTML file and the post
    /// data of each form in it, then the password hash of uid and pass when both are given.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Example.exe page.html [uid pass]");
                return 1;
            }

            HtmlDocument doc = HtmlParser.ParseHtml(File.ReadAllText(args[0]));
            Console.Write(doc.GenerateStruct());
            foreach (HtmlNode form in doc.SelectDescendantNodes("form"))
            {
                Console.WriteLine("form {0}: {1}", ((HtmlTag)form).GetAttributeValue("action"),
                    HtmlHelper.BuildPostData((HtmlTag)form));
            }

            if (args.Length >= 3)
            {
                Console.WriteLine("HashPass: " + Security.HashPass(args[1], args[2]));
            }
            return 0;
        }
    }
}
