/*
 * Builds a feedback mail from the subject, sender and text fields. It attaches a log with the
 * version, the highest unlocked mission and a world dump, plus a save of the open world if there
 * is one, and sends it over SMTP.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Feedback : MonoBehaviour
{
	[SerializeField]
	private InputField uiSubject;
	[SerializeField]
	private InputField uiEmail;
	[SerializeField]
	private InputField uiText;

	/// <summary>
	/// The sender field is left as it is, so it can be reused for the next message.
	/// </summary>
	public void Clear()
	{
		uiSubject.text = "";
		uiText.text = "";
	}

	/// <summary>
	/// Because this is async void, callers cannot await it, and a failed send only shows up in the
	/// log.
	/// </summary>
	public async void Send()
	{

		var message = new MailMessage();
		message.From = new MailAddress("feedback@mailer.example");
		message.To.Add("support@mailer.example");
		message.Subject = uiSubject.text;
		message.Body = Text();

		if (WorldView.Instance != null)
		{
			message.Attachments.Add(Save());
		}
		message.Attachments.Add(Log());

		var client = new SmtpClient("mailer.example");

		client.Port = 25;
		client.Credentials = new NetworkCredential("feedback@mailer.example", "<SMTP_PASSWORD>");
		client.EnableSsl = true;

		// The server certificate is accepted only when no policy errors are reported. This
		// callback is set process-wide on ServicePointManager.
		ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
		try
		{
			await client.SendMailAsync(message);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private string Text()
	{
		return "Sender: \"" + uiEmail.text + "\"\n" +
			"Version: " + World.Version + "\n" +
			"Text: " + uiText.text;
	}

	private Attachment Log()
	{
		var text = "Version: " + World.Version + "\n";
		text += $"Max Unlocked mission: {MainMenu.MaxUnlockedMission}\n\n";

		if (World.Instance != null)
		{
			var dump = new FeedbackDump();
			World.Instance.Dump(dump);
			text += dump.Text;
		}
		// ASCII encoding replaces any non-ASCII character from the world dump with a question
		// mark.
		byte[] buffer = Encoding.ASCII.GetBytes(text);
		System.IO.MemoryStream stream = new System.IO.MemoryStream();
		stream.Write(buffer, 0, buffer.Length);
		stream.Position = 0;
		return new Attachment(stream, "Log.txt");
	}

	private Attachment Save()
	{
		System.IO.MemoryStream writer = new System.IO.MemoryStream();
		WorldView.Instance.Save(writer);
		// The save bytes are copied into a new stream rewound to position 0, so the attachment
		// reads them from the start.
		byte[] buffer = writer.ToArray();

		System.IO.MemoryStream stream = new System.IO.MemoryStream();
		stream.Write(buffer, 0, buffer.Length);
		stream.Position = 0;
		return new Attachment(stream, "Save.sav");
	}
}
