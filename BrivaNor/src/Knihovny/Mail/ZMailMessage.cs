/*
 * Adds an HTML alternate view to a MailMessage. Its body is bodyFmt with {0} replaced by an img
 * tag that points, through a fresh GUID content id, at the image bytes attached as a linked
 * resource.
 */
using System;
using System.Net.Mail;
using System.IO;

namespace BrivaNor.Knihovny.Mail
{
	public static class ZMailMessage
	{
		public static void ZAttachInlineImage(this MailMessage mail, byte[] b, string mediaType, string bodyFmt)
		{
			LinkedResource res = new LinkedResource(new MemoryStream(b), mediaType);
			res.ContentId = Guid.NewGuid().ToString();

			// Any other braces in bodyFmt must be doubled, or String.Format throws.
			string htmlBody = String.Format(bodyFmt, "<img src='cid:" + res.ContentId + "'/>");
			AlternateView alternateView = AlternateView.CreateAlternateViewFromString(htmlBody, null, "text/html");
			alternateView.LinkedResources.Add(res);

			mail.AlternateViews.Add(alternateView);
			mail.IsBodyHtml = true;
		}
	}

}
