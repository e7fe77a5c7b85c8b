// The meter's acquisition commands (runs, records, polling, zeroing)
// ==================================================================
// The grammar is that of the other part of this class. The meter samples at 100 Hz, and at 10 kHz
// on the high-speed channel in power and voltage mode, where decimation (CONF:DEC, CONF:DEC:RATE)
// keeps one sample of n. In energy mode it gives a record per pulse; in LPEM mode it marks the
// samples during which it works out a pulse's energy, then the sample holding that energy.
//
// Runs take the settings in force when they start:
//   plain              (TRIG:WAIT 0, CONF:SNAP 0) samples from the start; with CONF:CONT 0 the run
//                      ends after CONF:CAP samples, with CONF:CONT 1 it goes on until ACQ:STOP.
//   wait for trigger   (TRIG:WAIT 1) a run is made of passes of CONF:CAP samples; each pass waits
//                      for the trigger (TRIG:SOUR, TRIG:SLOP and TRIG:LEV, or TRIG:FORC) and keeps
//                      up to CONF:PRET samples from before it; the trigger sample is flagged. With
//                      CONF:CONT 1 the meter arms again once a pass has been fetched; with
//                      CONF:CONT 0 the run ends after one pass.
//   snapshot           (CONF:SNAP 1) one pass as above, which the meter keeps to itself until it
//                      is complete and then hands over.
//   ACQ:STAR           starts a run (ERR 300 without a sensor); a run under way is dropped
//   ACQ:STOP           ends the run; in the trigger modes a pass under way is completed first.
//                      Samples not yet fetched are still handed over. OK with no run too.
//   ACQ:DATA?          hands over the samples taken since the last ACQ:DATA?, at most 2000: the
//                      line "state,taken,total,n" followed by n record lines, where state is
//                        IDLE  no run
//                        WAIT  armed, waiting for the trigger
//                        CAPT  taking samples
//                        XFER  taking no more: a complete pass, or the rest of a stopped run, is
//                              being handed over
//                        DONE  the run has ended and these are its last records
//                      taken counts the samples of the pass held or handed over; total is CONF:CAP.
//   While a run is under way SYST:STAT? also has 0x40000 (running), 0x80000 (armed) and
//   0x100000 (handing over, XFER).
//
// A record is one line "time,value,flags,period[,x,y][,seq]":
//   time    µs since the run started (0 in a polled record)
//   value   the measurement, in W, J or V as the mode says
//   flags   hex, the bits of MeasurementFlags (DataRecord.cs). Over and under range together
//           (0x3) say the meter could not measure, e.g. the sensor was unplugged: the run ends
//           with that record.
//   period  energy mode: µs since the previous pulse; otherwise 0
//   x,y     quad sensors: the beam position, as a fraction of the aperture's radius (-1 to 1)
//   seq     the sample's number in the run, when CONF:SEQ is 1 (never in a polled record)
//
// Polling and zeroing
//   MEAS?              the newest sample, as a record; NA without a sensor
//   MEAS:PULS?         energy and LPEM mode: the newest pulse not polled before, as a record; NA
//                      when there is none
//   SENS:TEMP?         the sensor's temperature in °C; NA when it has no thermometer
//   SYST:ZERO          starts zeroing, which also measures the ambient offset (SYST:ZERO:BASE?).
//                      The meter zeroes itself when it enters LPEM mode.
//   SYST:ZERO?         1 while zeroing, else 0
namespace PhoenixLibrary
{
    public static partial class SCPI
    {
        internal const string AcquisitionStart = "ACQ:STAR";
        internal const string AcquisitionStop = "ACQ:STOP";
        internal const string AcquisitionData = "ACQ:DATA";
        internal const string Measure = "MEAS";
        internal const string MeasurePulse = "MEAS:PULS";
        internal const string SensorTemperature = "SENS:TEMP";
        internal const string Zero = "SYST:ZERO";

        // The states in an ACQ:DATA? answer.
        internal const string Idle = "IDLE";
        internal const string Waiting = "WAIT";
        internal const string Capturing = "CAPT";
        internal const string Transferring = "XFER";
        internal const string Done = "DONE";

        internal const double LowSpeedRate_Hz = 100;
        internal const double HighSpeedRate_Hz = 10000;

        /// <summary>
        /// Over and under range at once: the meter could not measure.
        /// </summary>
        internal const MeasurementFlags CouldNotMeasure = MeasurementFlags.OverRange | MeasurementFlags.UnderRange;
    }
}
