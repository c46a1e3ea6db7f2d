/*
 * Wraps a Charge for display with change notification. The constructor copies the source's fields,
 * and two flags record whether an override and the charge are applied. The flags are stored in
 * SortIndex as a code: -3 for both, -2 for override only, -1 for charge only. GetAsCharge copies
 * everything back into a plain Charge, code included. A later DisplayCharge built from that Charge
 * decodes the flags again. Equality looks only at ChargeId, the two flags and Value.
 */
using System.Security.Cryptography.X509Certificates;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.CompilerServices;
using System.Security;

namespace ViewModels.Customers.Accounts
{
    public class DisplayCharge : Charge, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields: assigning them directly skips both the PropertyChanged event and the
        /// SortIndex update.
        /// </summary>
        bool _IsOverrideApplied;
        bool _IsChargeApplied;
        /// <summary>
        /// SetField raises PropertyChanged before MakeSortIndex runs, so a handler still sees the
        /// old SortIndex. MakeSortIndex runs even when the value did not change.
        /// </summary>
        public bool IsOverrideApplied { 
            get => _IsOverrideApplied;
            set
            {
                SetField(ref _IsOverrideApplied, value);
                MakeSortIndex();
            }
        }
        public bool IsChargeApplied
        {
            get => _IsChargeApplied;
            set
            {
                SetField(ref _IsChargeApplied, value);
                MakeSortIndex();
            }
        }
        /// <summary>
        /// Hides the base Value rather than overriding it. Writes made through a Charge-typed
        /// reference go straight to the base and raise no notification.
        /// </summary>
        public new decimal Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                if (value != base.Value)
                {
                    base.Value = value;
                    OnPropertyChanged();
                }
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Returns true and notifies only when the new value differs from the field by the default
        /// equality comparer.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        public DisplayCharge(Charge c) 
        {
            base.Id = c.Id;
            base.AccountId = c.AccountId;
            base.AlwaysApplied = c.AlwaysApplied;
            base.ChargeId = c.ChargeId;
            base.ChargeType = c.ChargeType;
            base.DisplayOnDriversScreen = c.DisplayOnDriversScreen;
            base.DisplayOnEntry = c.DisplayOnEntry;
            base.DisplayOnInvoice = c.DisplayOnInvoice;
            base.DisplayOnWaybill = c.DisplayOnWaybill;
            base.DisplayType = c.DisplayType;
            base.ExcludeFromFuelSurcharge = c.ExcludeFromFuelSurcharge;
            base.ExcludeFromTaxes = c.ExcludeFromTaxes;
            base.Formula = c.Formula;
            base.IsDiscountable = c.IsDiscountable;
            base.IsFormula = c.IsFormula;
            base.IsFuelSurcharge = c.IsFuelSurcharge;
            base.IsMultiplier = c.IsMultiplier;
            base.IsOverride = c.IsOverride;
            base.IsTax = c.IsTax;
            base.IsText = c.IsText;
            base.IsVolumeCharge = c.IsVolumeCharge;
            base.IsWeightCharge = c.IsWeightCharge;
            base.Label = c.Label;
            base.Max = c.Max;
            base.Min = c.Min;
            base.OverridenPackage = c.OverridenPackage;
            base.SortIndex = c.SortIndex;
            base.Text = c.Text;
            // Goes through the hiding setter, but no handler can be attached yet during
            // construction.
            this.Value = c.Value;

            // Copies the flags from another DisplayCharge. Each setter re-encodes SortIndex as it
            // runs. Example: with the flags true and false, the first setter gives -2, and the
            // second setter is a no-op that keeps -2.
            if (c is DisplayCharge dc)
            {
                IsOverrideApplied = dc.IsOverrideApplied;
                IsChargeApplied = dc.IsChargeApplied;
                MakeSortIndex();
            }
            else
            {
                // Decodes a plain Charge's code. For -3, setting IsOverrideApplied first briefly
                // yields -2, and IsChargeApplied then makes it -3. Any other SortIndex leaves both
                // flags false and SortIndex untouched.
                switch (SortIndex)
                {
                    case -3: IsOverrideApplied = true; IsChargeApplied = true; break;
                    case -2: IsOverrideApplied = true; IsChargeApplied = false; break;
                    case -1: IsOverrideApplied = false; IsChargeApplied = true; break;
                }
            }
        }

        /// <summary>
        /// Only overwrites SortIndex when at least one flag is set. With both flags false, a
        /// flag code in SortIndex is reset to 0 and any other SortIndex stays as it is.
        /// </summary>
        private void MakeSortIndex()
        {
            // Example: SortIndex 5 with only IsChargeApplied set becomes -1, and the 5 is lost.
            var rv = SortIndex;
            if (IsOverrideApplied && IsChargeApplied) rv = -3;
            else if (IsOverrideApplied) rv = -2;
            else if (IsChargeApplied) rv = -1;
            else if (rv >= -3 && rv <= -1) rv = 0;
            SortIndex = rv;
        }

        /// <summary>
        /// The result carries the flag code in SortIndex, so passing it back to the constructor
        /// restores both flags.
        /// </summary>
        public Charge GetAsCharge()
        {
            var rv = new Charge
            {
                Id = Id,
                AccountId = AccountId,
                AlwaysApplied = AlwaysApplied,
                ChargeId = ChargeId,
                ChargeType = ChargeType,
                DisplayOnDriversScreen = DisplayOnDriversScreen,
                DisplayOnEntry = DisplayOnEntry,
                DisplayOnInvoice = DisplayOnInvoice,
                DisplayOnWaybill = DisplayOnWaybill,
                DisplayType = DisplayType,
                ExcludeFromFuelSurcharge = ExcludeFromFuelSurcharge,
                ExcludeFromTaxes = ExcludeFromTaxes,
                Formula = Formula,
                IsDiscountable = IsDiscountable,
                IsFormula = IsFormula,
                IsFuelSurcharge = IsFuelSurcharge,
                IsMultiplier = IsMultiplier,
                IsOverride = IsOverride,
                IsTax = IsTax,
                IsText = IsText,
                IsVolumeCharge = IsVolumeCharge,
                IsWeightCharge = IsWeightCharge,
                Label = Label,
                Max = Max,
                Min = Min,
                OverridenPackage = OverridenPackage,
                SortIndex = SortIndex,
                Text = Text,
                Value = Value,
            };
            return rv;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public override bool Equals(object obj)
        {
            return obj is DisplayCharge dc && dc == this;
        }
        /// <summary>
        /// Other fields are ignored, so two instances that differ only in Label or Text compare
        /// equal. Both sides null are equal; exactly one null is not.
        /// </summary>
        public static bool operator ==(DisplayCharge a, DisplayCharge b)
        {
            if (a is null && b is null) return true;
            if (a is null || b is null) return false;
            return
            a.ChargeId == b.ChargeId &&
            a._IsOverrideApplied == b._IsOverrideApplied &&
            a._IsChargeApplied == b.IsChargeApplied &&
            a.Value == b.Value;
        }
        public static bool operator !=(DisplayCharge a, DisplayCharge b) => !(a == b);
    }
}
