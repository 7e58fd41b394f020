/*
 * Exposes an API action that takes a barcode from the request, looks up its grading through
 * Process, writes that position and then the completion signal, and returns the barcode and
 * position as JSON.
 */
using System;
using Apewer;
using Apewer.Web;

namespace MesKeeper.Eap.Sorting
{
    [Api("EapSorting")]
    public sealed class Controller : ApiController
    {
        [Caption("仅写入档位")]
        public void WritePositionOnly()
        {
            var barcode = Request.Parameter("barcode");
            // An empty barcode fails the request before any Process is opened.
            if (barcode.IsEmpty()) throw new Exception("未提供条码参数。");
            Logger.Write("EapSorting", "WritePositionOnly", "Barcode = " + barcode);

            using (var process = new Process())
            {
                int position = process.GetGradingInfo(barcode).Int32();
                process.WritePosition(position);
                process.WriteComplete();
                Response.Data = Json.From(new
                {
                    Barcode = barcode,
                    Position = position
                });
            }
        }
    }
}
