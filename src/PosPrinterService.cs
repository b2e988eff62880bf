/*
 * Sends text to a network receipt printer over a raw TCP socket, by default on port 9100, using
 * ESC/POS byte commands. Each print method opens its own connection, writes ISO-8859-1 bytes and
 * ends with a paper cut, and the using blocks close the connection afterwards. Errors of any kind
 * are caught and written to the console, so callers never see an exception. PrintText sends a
 * finished string, while PrintReceipt builds a table from dictionaries of counts and three
 * amounts.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;

namespace GartenbahnReport
{
    public class PosPrinterService
    {
        /// <summary>
        /// Address and port are fixed at construction; a different printer needs a new instance.
        /// </summary>
        private readonly string _printerIpAddress;
        private readonly int _printerPort;

        public PosPrinterService(string printerIpAddress, int printerPort = 9100)
        {
            _printerIpAddress = printerIpAddress;
            _printerPort = printerPort;
        }

        public void PrintText(string text)
        {
            try
            {
                // The TcpClient constructor connects at once, so an unreachable printer throws
                // here and lands in the catch below.
                using (TcpClient client = new TcpClient(_printerIpAddress, _printerPort))
                using (NetworkStream stream = client.GetStream())
                {
                    // ESC/POS-Befehle vorbereiten
                    byte[] escPosCommand = Encoding.GetEncoding("ISO-8859-1").GetBytes(text);

                    // ESC/POS-Befehle senden
                    stream.Write(escPosCommand, 0, escPosCommand.Length);
                    // The trailing line feed makes the printer print any last line that the text
                    // leaves unterminated before the cut.
                    stream.WriteByte(0x0A); // Zeilenumbruch nach dem Text

                    // Ausschneidebefehl senden
                    byte[] cutCommand = { 0x1D, 0x56, 66, 0x00 }; // Ausschneiden
                    // GS V with function 66 feeds paper by the amount in the last byte, here zero,
                    // and then cuts.
                    stream.Write(cutCommand, 0, cutCommand.Length);

                    Console.WriteLine("Text erfolgreich an den Drucker gesendet.");
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the caller cannot tell a failed print from a
                // successful one.
                Console.WriteLine("Fehler beim Senden des Textes an den Drucker: " + ex.Message);
            }
        }

        public void PrintReceipt(Dictionary<string, int> banknotes, Dictionary<string, int> coins, decimal subtotal, decimal change, decimal total)
        {
            try
            {
                using (TcpClient client = new TcpClient(_printerIpAddress, _printerPort))
                using (NetworkStream stream = client.GetStream())
                {
                    // Initialisieren des Druckers
                    stream.WriteByte(0x1B); // ESC
                    // ESC @ resets the printer to its default settings before this receipt,
                    // clearing any modes left by earlier jobs.
                    stream.WriteByte(0x40); // @
                    stream.WriteByte(0x0A); // Zeilenumbruch

                    // Drucken der Banknoten
                    foreach (var entry in banknotes)
                    {
                        string denomination = entry.Key;
                        int count = entry.Value;
                        // The denomination is left-aligned in 6 characters and the count
                        // right-aligned in 2; a key of "200" with count 3 gives "| 200    x  3
                        // EURO = |", followed by five empty 6-wide cells. Counts above 99 widen
                        // the row.
                        string text = $"| {denomination,-6} x {count,2} EURO = | {"",6} | {"",6} | {"",6} | {"",6} | {"",6} |";
                        byte[] escPosCommand = Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
                        stream.Write(escPosCommand, 0, escPosCommand.Length);
                        stream.WriteByte(0x0A); // Zeilenumbruch nach jeder Zeile
                    }

                    // Drucken der Münzen
                    foreach (var entry in coins)
                    {
                        string denomination = entry.Key;
                        int count = entry.Value;
                        // Coin rows use the same layout as banknote rows; rows appear in the
                        // dictionary's enumeration order.
                        string text = $"| {denomination,-6} x {count,2} EURO = | {"",6} | {"",6} | {"",6} | {"",6} | {"",6} |";
                        byte[] escPosCommand = Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
                        stream.Write(escPosCommand, 0, escPosCommand.Length);
                        stream.WriteByte(0x0A); // Zeilenumbruch nach jeder Zeile
                    }

                    // Trennlinie und weitere Texte
                    string horizontalLine = "+---------------------------------+--------+--------+--------+--------+--------+";
                    // Characters outside Latin-1 are replaced by '?' when this encoding is used.
                    byte[] horizontalLineBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(horizontalLine);
                    stream.Write(horizontalLineBytes, 0, horizontalLineBytes.Length);
                    stream.WriteByte(0x0A);

                    // The :C format uses the current culture's currency style; the widths 28, 30
                    // and 33 balance the label lengths, so each value ends at column 46, for
                    // example 18 characters of "| Zwischensumme = " plus 28.
                    string subtotalText = $"| Zwischensumme = {subtotal,28:C} | {"",6} | {"",6} | {"",6} | {"",6} | {"",6} |";
                    byte[] subtotalBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(subtotalText);
                    stream.Write(subtotalBytes, 0, subtotalBytes.Length);
                    stream.WriteByte(0x0A);

                    string changeText = $"| Wechselgeld = {change,30:C} | {"",6} | {"",6} | {"",6} | {"",6} | {"",6} |";
                    byte[] changeBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(changeText);
                    stream.Write(changeBytes, 0, changeBytes.Length);
                    stream.WriteByte(0x0A);

                    string totalText = $"| Endsumme = {total,33:C} | {"",6} | {"",6} | {"",6} | {"",6} | {"",6} |";
                    byte[] totalBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(totalText);
                    stream.Write(totalBytes, 0, totalBytes.Length);
                    stream.WriteByte(0x0A);

                    // Ausschneidebefehl
                    byte[] cutCommand = { 0x1D, 0x56, 66, 0x00 }; // Ausschneiden
                    // The receipt is cut without the extra line feed used in PrintText, so the
                    // last table row already ends with its own line feed.
                    stream.Write(cutCommand, 0, cutCommand.Length);

                    Console.WriteLine("Beleg erfolgreich gedruckt.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Drucken des Belegs: " + ex.Message);
            }
        }
    }
}
