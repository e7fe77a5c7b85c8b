/*
 * Lets time axes reuse the numeric scale manager: the constructor installs horizontal options that
 * store DateTimes as seconds, and each DateTime property converts through ScaleOptionsHorizontal,
 * with DateTime.MinValue and MaxValue standing for Auto as negative and positive infinity.
 */
using System;

using SharedLibrary;
using PhoenixLibrary;

namespace PhoenixControlLibrary.Scaling
{
	//  Provide uniform interface for horizontal (Time) scaling
	public class ScaleManagerHorizontal : ScaleManagerVertical
	{
		public ScaleManagerHorizontal(ComboBoxEditor minimumCombo, ComboBoxEditor maximumCombo, Action<object> updateControls)
		:	 base(minimumCombo, maximumCombo, updateControls)
		{
			ScaleOptions = new ScaleOptionsHorizontal(new SecondsConverter());
		}
		
		/// <summary>
		/// Stores both bounds, then rebuilds the options and combos, because while the maximum is
		/// Auto the tick list is derived from ActualMaximum.
		/// </summary>
		public void SetActual(DateTime actualMinimum, DateTime actualMaximum)
		{
			((ScaleOptionsHorizontal)ScaleOptions).SetActual(actualMinimum, actualMaximum);
			SelectionChanged();
		}

		/// <summary>
		/// These hide the base double properties, so a caller holding a ScaleManagerVertical
		/// reference reads raw seconds instead of DateTimes.
		/// </summary>
		public new DateTime ActualMinimum
		{
		 get { return ScaleOptionsHorizontal.ToDateTime(base.ActualMinimum); }
		set { base.ActualMinimum = ScaleOptionsHorizontal.FromDateTime(value); }
		}

		public new DateTime ActualMaximum
		{
		 get { return ScaleOptionsHorizontal.ToDateTime(base.ActualMaximum); }
		set { base.ActualMaximum = ScaleOptionsHorizontal.FromDateTime(value); }
		}

		public new DateTime SelectedMaximum
		{
		 get { return ScaleOptionsHorizontal.ToDateTime(base.SelectedMaximum); }
		set { base.SelectedMaximum = ScaleOptionsHorizontal.FromDateTime(value); }
		}

		public new DateTime SelectedMinimum
		{
		 get { return ScaleOptionsHorizontal.ToDateTime(base.SelectedMinimum); }
		set { base.SelectedMinimum = ScaleOptionsHorizontal.FromDateTime(value); }
		}
	}
}
