/*
 * Rewrites link and image addresses in an HTML tree into absolute ones, resolved against a base
 * address. Flags choose which element kinds are handled, and null handles both.
 */
using System.Linq;
using System;

namespace HtmlAgilityPack
	{ 
	public static class Extensions
		{
		[Flags]
		public enum EAbsoluteNodes
			{
			A = 1 ,
			Img = 2
			}
		public static void ZAbsoluteUris(this HtmlNode baseNode, string lastAddress, EAbsoluteNodes? an = null)
			{
			// A null argument falls through ?? to true. A flag value of 0 handles nothing.
			if(an?.HasFlag(EAbsoluteNodes.A) ?? true)
				{
				// "//" selects from the document root, not only below baseNode. SelectNodes
				// returns null when nothing matches.
				HtmlNodeCollection links = baseNode.SelectNodes("//a");
				if(links != null)
				foreach(HtmlNode link in links)
					if(link.Attributes.Contains("href"))
						{
						string href = link.GetAttributeValue("href", "");
						// Throws UriFormatException if lastAddress is not absolute, which stops
						// the remaining nodes. Absolute hrefs come out unchanged.
						Uri uri = new Uri(new Uri(lastAddress), href);
						// Schemes such as mailto keep their original value.
						if(uri.Scheme != "http" && uri.Scheme != "https")
							continue;
						link.Attributes["href"].Value = uri.ToString();
						}
				}
			if(an?.HasFlag(EAbsoluteNodes.Img) ?? true)
				{
				HtmlNodeCollection imgnodes = baseNode.SelectNodes("//img");
				if(imgnodes != null)
				foreach(HtmlNode img in imgnodes)
					if(img.Attributes.Contains("src"))
						{
						string src = img.GetAttributeValue("src", "");
						// Unlike links, image sources are rewritten whatever the scheme.
						Uri uri = new Uri(new Uri(lastAddress), src);
						img.Attributes["src"].Value = uri.ToString();
						}
				}
			}

		}
	}
