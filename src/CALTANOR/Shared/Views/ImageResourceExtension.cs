/*
 * XAML markup extension that turns Source into an image loaded from embedded resources in the
 * assembly holding DayCrewListPage. A null Source, or one containing "bg", gives null instead of
 * an image.
 */
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FentaZa.Core.Views;

namespace CALTANOR.Shared.Views
{
	[ContentProperty("Source")]
	public class ImageResourceExtension : IMarkupExtension
	{
		public string Source { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (Source == null)
				return null;

            if (Source.Contains("bg"))
                return null;

            var imageResourceName = string.Empty;

			var assembly = typeof(DayCrewListPage).GetTypeInfo().Assembly;

			foreach (var res in assembly.GetManifestResourceNames())
			{
                // Substring match where the last matching resource name wins; with no match the
                // name stays empty.
                if (res.Contains(Source))
                    imageResourceName = res;
			}

			var imageSource = ImageSource.FromResource(imageResourceName);

			return imageSource;
		}
	}
}
