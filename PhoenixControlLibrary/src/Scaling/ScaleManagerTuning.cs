using System;

using SharedLibrary;
using PhoenixLibrary;

namespace PhoenixControlLibrary.Scaling
{
	//  Provide uniform interface for tuning level scaling
	public class ScaleManagerTuning : ScaleManagerVertical
	{
		public ScaleManagerTuning(ComboBoxEditor minimumCombo, ComboBoxEditor maximumCombo, Action<object> updateControls)
		:	 base(minimumCombo, maximumCombo, updateControls)
		{
			ScaleOptions = new ScaleOptionsTuning(new MagnitudeConverter());
		}

		/// <summary>
		/// Null if ScaleOptions has been replaced with another type, which SetRangeTable guards
		/// against.
		/// </summary>
		public ScaleOptionsTuning ScaleOptionsTuning
		{
			get { return ScaleOptions as ScaleOptionsTuning; }
		}
		
		public void SetRangeTable(RangeTable rangeTable)
		{
			if (ScaleOptionsTuning == null)
				return;
			ScaleOptionsTuning.SetRangeTable(rangeTable);		// send the RangeTable values into ScaleOptions
			SelectionChanged();
		}

		public bool MaximumIsAuto		// The current maximum is Auto
		{
			  // Unlike SetRangeTable this does not check for null.
			  get { return ScaleOptionsTuning.MaximumIsAuto; }
		}
	}
}
