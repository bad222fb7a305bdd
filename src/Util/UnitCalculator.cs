using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace Garviza.Util
{
    /// <summary>
    /// Global class to handle all units.
    /// </summary>
    public class UnitCalculator
    {
        /// <summary>
        /// Generell factor for all units
        /// </summary>
        public static long Scaling = 40000;
        private static UnitCalculator instance = null;

        /// <summary>
        /// Contains all units
        /// </summary>
        private List<Unit> units;
        /// <summary>
        /// The unit, that is selected
        /// </summary>
        private int selectedUnit;
        /// <summary>
        /// The old selected unit
        /// </summary>
        private int oldUnit;

        private List<ToolStripComboBox> unitCombos; // store return value so that the combo is stored statically
        private bool changing; // steuert Endlosschleifen
        private EventHandler comboChangeEvent;
        public static UnitCalculator Instance
        {
            get 
            {
                if (instance == null)
                {
                    instance = new UnitCalculator();
                }
                return instance; 
            }
            // Replacing the instance does not move registered combos; their TextChanged handlers
            // still point to the previous instance.
            set { instance = value; }
        }

        /// <summary>
        /// Gets the active units.
        /// </summary>
        /// <value>The active units.</value>
        public List<Unit> ActiveUnits
        {
            get 
            {
                // A new list is built on each call, so adding to or removing from it does not
                // change units.
                List<Unit> active = new List<Unit>();
                foreach (Unit u in units)
                {
                    if (u.Active)
                    {
                        active.Add(u);
                    }
                }
                return active; 
            }
            
        }

        public List<Unit> Units
        {
            get { return units; }
            // selectedUnit and oldUnit stay as plain indices and point into whatever list is
            // assigned here.
            set { units = value; }
        }

        /// <summary>
        /// Gets the old unit index.
        /// </summary>
        /// <value>The old unit index.</value>
        public int OldUnit
        {
            // Starts at 0 and changes only when selectUnit finds its unit. It then holds the index
            // from before the last successful change, and reselecting the same unit makes it equal
            // to the current one.
            get { return oldUnit; }
        }

        /// <summary>
        /// Gets the selected unit.
        /// </summary>
        /// <value>The selected unit.</value>
        public Unit SelectedUnit
        {
            get
            {
                try
                {
                    // An index outside the list, as with an empty list, yields a fresh bar unit
                    // (factor 1, offset 0) on every call. That object is not in units, so IndexOf
                    // and reference comparisons do not find it.
                    return units[selectedUnit];
                }
                catch (Exception )
                {
                    return new Unit("bar", 1d, 0d);
                }
            }
        }

        /// <summary>
        /// A list of unit comboboxes, where the unit can be selected.
        /// </summary>
        public List<ToolStripComboBox> UnitCombos
        {
            get { return unitCombos; }
            set { unitCombos = value; }
        }

        /// <summary>
        /// This delegate is called when the active unit is changed.
        /// </summary>
        public event UnitDelegate UnitChanged;

        /// <summary>
        /// Initialize the UnitCalculator and the list
        /// </summary>
        private UnitCalculator()
        {
            units = new List<Unit>();
            unitCombos = new List<ToolStripComboBox>();
            // Index 0 counts as selected before any unit exists, so the first unit added becomes
            // the selected one.
            selectedUnit = 0; // default bar

            // Kept in a field so that registerUnitCombo and removeUnitCombo attach and detach the
            // same delegate.
            comboChangeEvent = new EventHandler(comboChange);
        }



        /// <summary>
        /// Changes the selected unit.
        /// </summary>
        /// <param name="unit">The unit.</param>
        public void selectUnit(Unit unit)
        {
            // A unit not in the list leaves both indices unchanged, but UnitChanged is still
            // raised with the passed unit.
            if (units.IndexOf(unit) >= 0)
            {
                oldUnit = selectedUnit;
                selectedUnit = units.IndexOf(unit);
            }

            if (UnitChanged != null)
            {
                UnitChanged(unit);
            }

        }

        /// <summary>
        /// Changes the selected unit.
        /// </summary>
        /// <param name="unit">The unit.</param>
        public void selectUnit(string unit)
        {
            foreach (Unit u in units)
            {
                // Names are compared case-sensitively and the first match wins. No match selects
                // nothing and raises no event.
                if (u.Name == unit)
                {
                    selectUnit(u);
                    break;
                }
            }

        }

        /// <summary>
        /// Calculate the bar value into the current selected unit
        /// </summary>
        /// <param name="value">Bar value</param>
        /// <returns>The current measurement value</returns>
        public double barToValue(double value)
        {
            return barToValue(value, selectedUnit);
        }

        /// <summary>
        /// Calculate the bar value into a unit
        /// </summary>
        /// <param name="value">Bar value</param>
        /// <param name="unit">The unit number</param>
        /// <returns>The value in the selected unit</returns>
        public double barToValue(double value, int unit)
        {
            // NaN and the infinities return before factor and offset are applied, so they come
            // back unchanged whatever the unit.
            if (double.IsNaN(value))
            {
                return value;
            }
            else if (double.IsPositiveInfinity(value))
            {
                return value;
            }
            else if (double.IsNegativeInfinity(value))
            {
                return value;
            }
            else if (units.Count > unit)
            {
                // Factor 100 with offset 0 turns 2.5 bar into 250; factor 2 with offset 1 turns 3
                // bar into 7. An index past the end returns the value in bar.
                return (value * units[unit].Factor) + units[unit].Offset;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Calculate the unit value to bar value
        /// </summary>
        /// <param name="value">Value in current selected unit</param>
        /// <returns>Value in bar</returns>
        public double valueToBar(double value)
        {
            return valueToBar(value, selectedUnit);
        }

        /// <summary>
        /// Calculate the unit value to bar value
        /// </summary>
        /// <param name="value">Value in current selected unit</param>
        /// <returns>Value in bar</returns>
        public double valueToBar(double value, int unit)
        {
            if (units.Count > unit)
            {
                // Inverse of barToValue: (7 - 1) / 2 = 3 for factor 2 and offset 1. A Factor of 0
                // yields infinity or NaN, and an index past the end returns the value unchanged.
                return (value - units[unit].Offset) / units[unit].Factor;
            }
            else
            {
                return value;
            }
        }

        public double valueToBar_WithOldUnit(double value)
        {
            // Uses the index from before the last successful selectUnit, which is 0 until one
            // happens.
            return valueToBar(value, this.OldUnit);
        }



        /// <summary>
        /// Adds a new unit.
        /// </summary>
        /// <param name="u">The unit to add.</param>
        /// <returns>The added unit.</returns>
        public Unit addUnit(Unit u)
        {
            // Duplicates are not checked, and IndexOf then finds the first copy. Combos already
            // registered are not refilled; only combos registered later list the new unit.
            units.Add(u);

            return u;
        }

        /// <summary>
        /// Register the combo and notify them if active unit is changed. Also sync all comboes.
        /// </summary>
        /// <param name="combo">The combo.</param>
        public void registerUnitCombo(ToolStripComboBox combo)
        {
            unitCombos.Add(combo);

            // Only active units are listed, but the selection is taken from the full list, so
            // units must hold an entry at selectedUnit before a combo is registered.
            foreach (Unit u in units)
            {
                if (u.Active)
                {
                    combo.Items.Add(u);
                }
            }
            combo.SelectedItem = units[selectedUnit];

            // Attached after the initial selection so that filling the combo does not run
            // comboChange.
            combo.TextChanged += comboChangeEvent;
        }

        public void removeUnitCombo(ToolStripComboBox combo)
        {
            // Detached first so the combo no longer drives the selection once it is out of the
            // list.
            combo.TextChanged -= comboChangeEvent;
            unitCombos.Remove(combo);
        }

        /// <summary>
        /// Handles the UnitChanged event of the combo control. It tells them the new values.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void comboChange(object sender, EventArgs e)
        {
            // Setting SelectedItem on the other combos raises their TextChanged on this same
            // thread. lock is reentrant there, so this flag is what stops the handler from running
            // again for each of them.
            if (!changing)
            {
                lock (this)
                {
                    // This handler is attached only in registerUnitCombo, so sender is always a
                    // registered ToolStripComboBox.
                    changing = true;
                    // forward all units
                    selectUnit((Unit)((ToolStripComboBox)sender).SelectedItem);

                    foreach (ToolStripComboBox cb in this.unitCombos)
                    {
                        // The sender already shows the new choice; only the other combos are
                        // updated.
                        if (cb != sender)
                        {
                            cb.SelectedItem = units[selectedUnit];
                        }
                    }
                    changing = false;
                }
            }
        }
    }

    /// <summary>
    /// The unit class. Every Unit have a name and a factor and offset to the bar unit. e.g. bar -> kPa: factor 100, offset 0
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// The unit name
        /// </summary>
        private String name;

        /// <summary>
        /// The unit factor to the bar unit
        /// </summary>
        private double factor;

        /// <summary>
        /// The unit offset to the bar unit
        /// </summary>
        private double offset;

        /// <summary>
        /// Active -> This can be shown inone of the Unit comboboxes
        /// </summary>
        private bool active;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name of the unit.</value>
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the factor.
        /// </summary>
        /// <value>The factor to bar.</value>
        public double Factor
        {
            get { return factor; }
            set { factor = value; }
        }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        /// <value>The offset.</value>
        public double Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Unit"/> is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if active; otherwise, <c>false</c>.
        /// </value>
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Unit"/> class. Standard as bar
        /// </summary>
        public Unit() : this("", 1.0, 0.0)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Unit"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="factor">The factor.</param>
        public Unit(string name, double factor) : this(name, factor, 0.0)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Unit"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="factor">The factor.</param>
        /// <param name="offset">The offset.</param>
        public Unit(string name, double factor, double offset)
        {
            this.name = name;
            this.factor = factor;
            this.offset = offset;
            // New units are active and are listed in combos registered afterwards.
            this.active = true;
        }

        /// <summary>
        /// Converts the unit to string. The standard behaviour of toString is like the name of unit
        /// </summary>
        /// <returns>The name of the unit</returns>
        public override String ToString()
        {
            // Combo boxes display items through ToString, so the name is what the user sees.
            return name;
        }
    }
}
