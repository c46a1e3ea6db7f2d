/*
 * Declares the Shipment Entry keyboard commands as static RoutedUICommand fields. Make builds each
 * field from a display text, the field's own name and one key gesture. Most commands use Ctrl or
 * Ctrl+Shift with a letter, Calculate and Next Section use a bare function key, and the section
 * jumps use Alt with a top-row digit. The same key can serve two commands when the modifiers
 * differ.
 */
using System.Windows.Input;

namespace ViewModels.Trips.TripEntry
{
    /// <summary>
    /// Keyboard commands of the Shipment Entry page; the page binds each to its
    /// ...CommandBinding_Executed handler.
    /// </summary>
    public static class TripEntryCommands
    {
        public static readonly RoutedUICommand NewTrip = Make("New Shipment", nameof(NewTrip), Key.N, ModifierKeys.Control);
        /// <summary>
        /// Ctrl+S saves, while Ctrl+Shift+S is Schedule below; only the Shift modifier tells them
        /// apart.
        /// </summary>
        public static readonly RoutedUICommand UpdateTrip = Make("Save Shipment", nameof(UpdateTrip), Key.S, ModifierKeys.Control);
        /// <summary>
        /// F9 needs no modifier; WPF accepts bare function keys in a KeyGesture.
        /// </summary>
        public static readonly RoutedUICommand CaclulateTrip = Make("Calculate", nameof(CaclulateTrip), Key.F9, ModifierKeys.None);
        public static readonly RoutedUICommand FindAccount = Make("Find Account", nameof(FindAccount), Key.A, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedUICommand CloneTrip = Make("Clone", nameof(CloneTrip), Key.C, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedUICommand FindTrip = Make("Find Shipment", nameof(FindTrip), Key.F, ModifierKeys.Control);
        /// <summary>
        /// Ctrl+Shift+Delete clears the form, so a plain Delete in a field does not trigger it.
        /// </summary>
        public static readonly RoutedUICommand ClearTrip = Make("Clear", nameof(ClearTrip), Key.Delete, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedUICommand LoadCalculator = Make("Load Calculator", nameof(LoadCalculator), Key.L, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedUICommand ScheduleTrip = Make("Schedule", nameof(ScheduleTrip), Key.S, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedUICommand AuditTrip = Make("Audit", nameof(AuditTrip), Key.U, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedUICommand SwapAddresses = Make("Swap Addresses", nameof(SwapAddresses), Key.W, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedUICommand ShowWaybill = Make("Waybill", nameof(ShowWaybill), Key.B, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedUICommand CloneReturn = Make("Clone Return", nameof(CloneReturn), Key.R, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedUICommand ClonePickup = Make("Clone Pickup", nameof(ClonePickup), Key.P, ModifierKeys.Control | ModifierKeys.Shift);
        /// <summary>
        /// F6 is the other command that needs no modifier.
        /// </summary>
        public static readonly RoutedUICommand SuperTab = Make("Next Section", nameof(SuperTab), Key.F6, ModifierKeys.None);
        /// <summary>
        /// Alt+1 to Alt+9 jump to the sections in form order, and Alt+0 jumps to Reference. D1 to
        /// D0 are the top-row digit keys, not the numeric keypad.
        /// </summary>
        public static readonly RoutedUICommand JumpBilling = Make("Billing", nameof(JumpBilling), Key.D1, ModifierKeys.Alt);
        public static readonly RoutedUICommand JumpPickup = Make("Pickup", nameof(JumpPickup), Key.D2, ModifierKeys.Alt);
        public static readonly RoutedUICommand JumpDelivery = Make("Delivery", nameof(JumpDelivery), Key.D3, ModifierKeys.Alt);
        public static readonly RoutedUICommand JumpPackage = Make("Package", nameof(JumpPackage), Key.D4, ModifierKeys.Alt);
        public static readonly RoutedUICommand JumpWeight = Make("Weight", nameof(JumpWeight), Key.D5, ModifierKeys.Alt);
        public static readonly RoutedUICommand JumpCharges = Make("Charges", nameof(JumpCharges), Key.D6, ModifierKeys.Alt);
        public static readonly RoutedUICommand JumpPickupNotes = Make("Pickup Notes", nameof(JumpPickupNotes), Key.D7, ModifierKeys.Alt);
        public static readonly RoutedUICommand JumpDeliveryNotes = Make("Delivery Notes", nameof(JumpDeliveryNotes), Key.D8, ModifierKeys.Alt);
        public static readonly RoutedUICommand JumpServices = Make("Services", nameof(JumpServices), Key.D9, ModifierKeys.Alt);
        public static readonly RoutedUICommand JumpReference = Make("Reference", nameof(JumpReference), Key.D0, ModifierKeys.Alt);

        /// <summary>
        /// Every command is owned by this class and has a single gesture. WPF's KeyGesture rejects
        /// a letter or digit key with no modifier, which is why only function keys appear here
        /// without one.
        /// </summary>
        private static RoutedUICommand Make(string text, string name, Key key, ModifierKeys modifiers) =>
            new RoutedUICommand(text, name, typeof(TripEntryCommands), new InputGestureCollection { new KeyGesture(key, modifiers) });
    }
}
