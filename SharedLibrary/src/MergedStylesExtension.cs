/*
 * Builds in XAML a style that starts from BasedOn and gains every setter and trigger of
 * MergeStyle, including those MergeStyle inherits.
 */
using System;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;

namespace SharedLibrary
{
    [MarkupExtensionReturnType(typeof(Style))]
    public class MergedStylesExtension : MarkupExtension
    {
        public Style BasedOn { get; set; }

        public Style MergeStyle { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // With no MergeStyle the BasedOn style is returned unchanged, even if it is null.
            if (MergeStyle == null)
                return BasedOn;
			// Without BasedOn, the merged style targets what MergeStyle targets.
			var result = new Style(BasedOn?.TargetType ?? MergeStyle.TargetType, BasedOn);
            MergeWithStyle(result, MergeStyle);
            return result;
        }

        private static void MergeWithStyle(Style style, Style mergeStyle)
        {
            // Ancestors are added first, so for C based on B, B's setters precede C's.
            if (mergeStyle.BasedOn != null)
                MergeWithStyle(style, mergeStyle.BasedOn);
            foreach (var setter in mergeStyle.Setters)
                style.Setters.Add(setter);
            foreach (var trigger in mergeStyle.Triggers)
                style.Triggers.Add(trigger);
        }
    }
}
