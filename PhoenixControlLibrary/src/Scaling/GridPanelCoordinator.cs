/*
 * Shows, hides and persists a panel that occupies one Grid column or row. Hiding collapses the
 * panel, saves the current length and sets the length to zero. Showing restores the saved length.
 * Each change calls the LayoutChanged callback. LayoutState turns length, saved length and
 * visibility into a "length|saved|flag" string and back, and also accepts the older
 * comma-separated form. Subclasses bind Length to a ColumnDefinition width or a RowDefinition
 * height.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PhoenixControlLibrary.Scaling
{
    public class GridPanelCoordinator
    {
        protected UserControl Panel;
        protected GridLength SavedLength;

        /// <summary>
        /// The callback may be null; OnLayoutChanged checks for that before calling it.
        /// </summary>
        public Action LayoutChanged;
        public const int LayoutFieldCount = 3;
        public const string LayoutFieldSeparator = "|";
        public const string LegacyLayoutFieldSeparator = ",";

        /// <summary>
        /// A single converter reads and writes the "Auto", "*" and pixel text forms of a
        /// GridLength.
        /// </summary>
        public static readonly GridLengthConverter GLConverter = new GridLengthConverter();
        public static readonly GridLength ZeroLength = new GridLength(0.0);
        public static readonly GridLength AutoLength = new GridLength(0.0, GridUnitType.Auto);
        public static readonly GridLength StarLength = new GridLength(0.0, GridUnitType.Star);

        protected GridPanelCoordinator(UserControl panel, Action layoutChanged)
        {
            Panel = panel;
            LayoutChanged = layoutChanged;
        }

        protected void OnLayoutChanged()
        {
            if (LayoutChanged != null)
            {
                LayoutChanged();
            }
        }

        public virtual GridLength Length { get; set; }

        public bool IsVisible
        {
            get
            {
                // The panel's own Visibility, so a hidden ancestor or a window not yet shown does
                // not count as the panel being hidden.
                return Panel.Visibility == Visibility.Visible;
            }
            set
            {
                if (IsVisible != value)
                {
                    Panel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    // The length is saved only when hiding. For example, hiding a 200-pixel column
                    // sets SavedLength to 200 and Length to 0, and showing it again restores 200.
                    if (!value) SavedLength = Length;
                    Length = value ? SavedLength : ZeroLength;
                    OnLayoutChanged();
                }
            }
        }

        public char LayoutFieldSeparatorChar { get { return LayoutFieldSeparator[0]; } }
        public char LegacyLayoutFieldSeparatorChar { get { return LegacyLayoutFieldSeparator[0]; } }

        public string LayoutState
        {
            get
            {
                // For example, a hidden panel that was 200 pixels wide produces "0|200|0".
                var fields = new[] { GLConverter.ConvertToString(Length), GLConverter.ConvertToString(SavedLength), BoolToString(IsVisible) };
                return String.Join(LayoutFieldSeparator, fields);
            }
            set
            {
                // "|" is the new field separator
                if (value.Contains(LayoutFieldSeparatorChar))
                {
                    var fields = value.Split(LayoutFieldSeparatorChar);
                    if (fields.Length == LayoutFieldCount)
                    {
                        // Visibility is set first because its setter writes Length and SavedLength
                        // when it changes state; the lengths read after it then stand.
                        IsVisible = GetBool(fields[2]);
                        // If a length field cannot be converted, the converter throws after
                        // IsVisible has already been applied.
                        Length = (GridLength)GLConverter.ConvertFromString(fields[0]);
                        SavedLength = (GridLength)GLConverter.ConvertFromString(fields[1]);
                    }
                }
                // "," was the original field separator - here for legacy support
                else
                {
                    var fields = value.Split(LegacyLayoutFieldSeparatorChar);
                    if (fields.Length == LayoutFieldCount)
                    {
                        IsVisible = GetBool(fields[2]);
                        Length = (GridLength)GLConverter.ConvertFromString(fields[0]);
                        SavedLength = (GridLength)GLConverter.ConvertFromString(fields[1]);
                    }
                }
            }
        }

        public static string BoolToString(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// Any nonzero integer counts as true; text that is not an integer counts as false.
        /// </summary>
        public static bool GetBool(string s)
        {
            int n;
            if (int.TryParse(s, out n))
            {
                return n != 0;
            }
            return false;
        }
    }

    public class GridPanelCoordinatorVertical : GridPanelCoordinator
    {
        /// <summary>
        /// Length reads and writes this column's Width.
        /// </summary>
        private ColumnDefinition ColumnDef;

        public override GridLength Length
        {
            get
            {
                return ColumnDef.Width;
            }
            set
            {
                ColumnDef.Width = value;
            }
        }

        public GridPanelCoordinatorVertical(UserControl panel, ColumnDefinition columnDef, Action layoutChanged)
            : base(panel, layoutChanged)
        {
            ColumnDef = columnDef;
        }
    }

    public class GridPanelCoordinatorHorizontal : GridPanelCoordinator
    {
        /// <summary>
        /// Length reads and writes this row's Height.
        /// </summary>
        private RowDefinition RowDef;

        public override GridLength Length
        {
            get
            {
                return RowDef.Height;
            }
            set
            {
                RowDef.Height = value;
            }
        }

        public GridPanelCoordinatorHorizontal(UserControl panel, RowDefinition rowDef, Action layoutChanged)
            : base(panel, layoutChanged)
        {
            RowDef = rowDef;
        }
    }
}
