/*
 * Holds a code's type and data, built either directly as a backside code or by reading the last
 * two slash-separated segments of a URL.
 */
using System;
using System.Linq;

namespace ObnoLin.Views
{
    public class QRCode
    {
        public CodeType Type { get; set; }
        public string Data { get; set; }
        public string Code { get; set; }

        public QRCode(string data, string code)
        {
            Type = CodeType.Backside;
            Data = data;
            Code = code;
        }

        public QRCode(string url)
        {
            var parts = url.Split('/');
            // With no slash, all properties keep their defaults.
            if(parts.Count() < 2){
                return;
            }

            // For "a/item/42" this is "item", giving Item and Data "42"; unmatched segments leave
            // Type at its default.
            var firstPart = parts[parts.Length-2];
            if(firstPart == "qr"){
                Type = CodeType.Backside;
            } else if(firstPart == "item"){
                Type = CodeType.Item;
            }

            Data = parts[parts.Length-1];
        }
    }
}
