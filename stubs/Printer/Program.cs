// Stand-in for the ESC/POS network receipt printer (a device). It listens on 127.0.0.1, port 9100
// unless its argument names another, and prints each job that arrives as ISO-8859-1 text. Of the
// commands it understands ESC @ (initialise), ESC ! n (print mode) and GS V m n (cut, shown as a
// cut line). It goes on until stopped.
using System.Net;
using System.Net.Sockets;
using System.Text;

TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 9100);
listener.Start();
Console.WriteLine("Drucker bereit auf " + listener.LocalEndpoint);

while (true)
{
    using TcpClient client = listener.AcceptTcpClient();
    MemoryStream job = new MemoryStream();
    client.GetStream().CopyTo(job);
    byte[] data = job.ToArray();
    StringBuilder paper = new StringBuilder();
    for (int i = 0; i < data.Length; i++)
    {
        if (data[i] == 0x1B && i + 1 < data.Length && data[i + 1] == 0x40)
        {
            i += 1;
        }
        else if (data[i] == 0x1B && i + 2 < data.Length && data[i + 1] == 0x21)
        {
            i += 2;
        }
        else if (data[i] == 0x1D && i + 2 < data.Length && data[i + 1] == 0x56)
        {
            // GS V m takes a fourth byte n only where m is 65 or 66.
            i += data[i + 2] >= 65 ? 3 : 2;
            paper.AppendLine("\n- - - - - - - - - - - - (Schnitt) - - - - - - - - - - - -");
        }
        else
        {
            paper.Append(Encoding.Latin1.GetString(data, i, 1));
        }
    }
    Console.Write(paper);
}
