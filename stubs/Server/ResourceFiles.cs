// Part of the game server stand-in: the resource file host, HTTPS on 127.0.0.1 with a certificate made at start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Server
{
	// HttpListener can't serve HTTPS here, so a TcpListener and SslStream answer plain HTTP/1.1 GETs.
	public class ResourceFiles
	{
		public X509Certificate2 certificate;
		public int port;
		// "/path/name" -> file body
		public Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

		TcpListener listener;
		Thread thread;
		volatile bool running;

		public ResourceFiles()
		{
			using (RSA rsa = RSA.Create(2048))
			{
				CertificateRequest req = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				SubjectAlternativeNameBuilder san = new SubjectAlternativeNameBuilder();
				san.AddIpAddress(IPAddress.Loopback);
				req.CertificateExtensions.Add(san.Build());
				req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
				req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
				using (X509Certificate2 made = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
				{
					// Re-imported so that the private key is usable by SslStream on every platform.
					certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
				}
			}
		}

		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			running = true;
			thread = new Thread(Loop);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			running = false;
			if (listener != null) listener.Stop();
		}

		void Loop()
		{
			while (running)
			{
				TcpClient c;
				try { c = listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(delegate { Serve(c); });
			}
		}

		void Serve(TcpClient c)
		{
			try
			{
				using (c)
				using (SslStream ssl = new SslStream(c.GetStream(), false))
				{
					ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12 | SslProtocols.Tls13, false);
					string head = ReadHead(ssl);
					string[] first = head.Split('\n')[0].Trim().Split(' ');
					string path = first.Length > 1 ? first[1] : "/";
					int q = path.IndexOf('?');
					if (q >= 0) path = path.Substring(0, q);
					path = "/" + path.TrimStart('/');
					while (path.Contains("//")) path = path.Replace("//", "/");
					byte[] body;
					string status = "200 OK";
					lock (files)
					{
						if (!files.TryGetValue(Uri.UnescapeDataString(path), out body)) { body = Encoding.UTF8.GetBytes("not found"); status = "404 Not Found"; }
					}
					bool isHead = first[0] == "HEAD";
					string resp = "HTTP/1.1 " + status + "\r\nContent-Type: application/octet-stream\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
					byte[] rb = Encoding.ASCII.GetBytes(resp);
					ssl.Write(rb, 0, rb.Length);
					if (!isHead) ssl.Write(body, 0, body.Length);
					ssl.Flush();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("server: resource connection failed: " + e.Message);
			}
		}

		static string ReadHead(Stream s)
		{
			StringBuilder sb = new StringBuilder();
			int b;
			while ((b = s.ReadByte()) >= 0)
			{
				sb.Append((char)b);
				if (sb.Length >= 4 && sb[sb.Length - 1] == '\n' && sb[sb.Length - 2] == '\r' && sb[sb.Length - 3] == '\n') break;
				if (sb.Length > 65536) break;
			}
			return sb.ToString();
		}
	}
}
