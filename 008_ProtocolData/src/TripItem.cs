using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Protocol.Data
{
    /// <summary>
    /// A single part of the load, for example a product code, with associated
    /// description, pieces, weight, qty, skid id, lot number, etc
    /// </summary>
    public class TripItem
    {
        /// <summary>
        /// Product code, sku, stock keeping unit, etc
        /// </summary>
        [JsonIgnore]
        public string ItemCode { get => I; set => I = value; }
        /// <summary>
        /// Product code, sku, stock keeping unit, etc
        /// </summary>
        public string I { get; set; } = "";
        /// <summary>
        /// Only used when two product codes are required e.g. Glass
        /// </summary>
        [JsonIgnore]
        public string ItemCode1 { get => I1; set => I1 = value; }
        /// <summary>
        /// Only used when two product codes are required e.g. Glass
        /// </summary>
        public string I1 { get; set; } = "";
        /// <summary>
        /// Barcode number
        /// </summary>
        [JsonIgnore]
        public string Barcode { get => B; set => B = value; }
        /// <summary>
        /// Barcode number
        /// </summary>
        public string B { get; set; } = "";
        /// <summary>
        /// Only used when two barcodes are required e.g. Glass
        /// </summary>
        [JsonIgnore]
        public string Barcode1 { get => B1; set => B1 = value; }
        /// <summary>
        /// Only used when two barcodes are required e.g. Glass
        /// </summary>
        public string B1 { get; set; } = "";
        /// <summary>
        /// To describe the product in full
        /// </summary>
        [JsonIgnore]
        public string Description { get => D; set => D = value; }
        /// <summary>
        /// To describe the product in full
        /// </summary>
        public string D { get; set; } = "";
        /// <summary>
        /// A reference specific to this load item
        /// for example; lot number, skid id, batch id, etc
        /// </summary>
        [JsonIgnore]
        public string Reference { get => R; set => R = value; }
        /// <summary>
        /// A reference specific to this load item
        /// for example; lot number, skid id, batch id, etc
        /// </summary>
        public string R { get; set; } = "";
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        [JsonIgnore]
        public decimal Height { get => H; set => H = value; }
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        public decimal H { get; set; }
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        [JsonIgnore]
        public decimal Width { get => Wi; set => Wi = value; }
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        public decimal Wi { get; set; }
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        [JsonIgnore]
        public decimal Length { get => L; set => L = value; }
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        public decimal L { get; set; }
        /// <summary>
        /// Dimensions in centimeters cubed
        /// </summary>
        [JsonIgnore]
        public decimal Volume { get => V; set => V = value; }
        /// <summary>
        /// Dimensions in centimeters cubed
        /// </summary>
        public decimal V { get; set; }
        /// <summary>
        /// Could include number of boxes or containers
        /// </summary>
        [JsonIgnore]
        public decimal Pieces { get => P; set => P = value; }
        /// <summary>
        /// Could include number of boxes or containers
        /// </summary>
        public decimal P { get; set; }
        /// <summary>
        /// The weight of the load item
        /// </summary>
        [JsonIgnore]
        public decimal Weight { get => W; set => W = value; }
        /// <summary>
        /// The weight of the load item
        /// </summary>
        public decimal W { get; set; }
        /// <summary>
        /// The value of the load item e.g. for the purposes of calculating insurance
        /// </summary>
        [JsonIgnore]
        public decimal Value { get => Va; set => Va = value; }
        /// <summary>
        /// The value of the load item e.g. for the purposes of calculating insurance
        /// </summary>
        public decimal Va { get; set; }
        /// <summary>
        /// The 1st specific type of tax exempted from the item e.g. from some provinces in Canada this could be HST
        /// when 
        /// </summary>
        [JsonIgnore]
        public decimal Tax1 { get => T1; set => T1 = value; }
        /// <summary>
        /// The 1st specific type of tax exempted from the item e.g. from some provinces in Canada this could be HST,
        /// when the trip has a non-zero HST the customer must pay HST, however; if Tax1 then if the item is marked ZERO RATED then
        /// the customer does not pay the Tax1/HST
        /// </summary>
        public decimal T1 { get; set; }
        /// <summary>
        /// The 2nd specific type of tax exempted from the item e.g. from some provinces in Canada this could be GST
        /// </summary>
        [JsonIgnore]
        public decimal Tax2 { get => T2; set => T2 = value; }
        /// <summary>
        /// The 2nd specific type of tax exempted from the item e.g. from some provinces in Canada this could be GST
        /// </summary>
        public decimal T2 { get; set; }
        /// <summary>
        /// Marks that documents are attached to this item.
        /// </summary>
        [JsonIgnore]
        public bool HasDocuments { get => Hd; set => Hd = value; }
        public bool Hd { get; set; }
        /// <summary>
        /// Orignal quantity quoted qty i.e. 140 EA
        /// </summary>
        [JsonIgnore]
        public decimal Original { get => O; set => O = value; }
        /// <summary>
        /// Orignal quantity quoted qty i.e. 140 EA
        /// </summary>
        public decimal O { get; set; }
        /// <summary>
        /// Original quantity quoted unit of measure (UoM) i.e. EA, PC, BOX, PL
        /// </summary>
        [JsonIgnore]
        public decimal Qh { get => Q; set => Q = value; }
        /// <summary>
        /// Original quantity quoted unit of measure (UoM) i.e. EA, PC, BOX, PL
        /// </summary>
        public decimal Q { get; set; }
        /// <summary>
        /// Is valid only when multiple file formats are associated with this trip or trip item.
        /// This will be called BinaryData2 next.
        /// </summary>
        [JsonIgnore]
        public bool BinaryData1 { get => Bd1; set => Bd1 = value; }
        /// <summary>
        /// Is valid only when multiple file formats are associated with this trip or trip item.
        /// This will be called BinaryData2 next.
        /// </summary>
        public bool Bd1 { get; set; }
    }
    /// <summary>
    /// One package on a trip, with its own size and value figures and a list of the items packed in
    /// it.
    /// </summary>
    public class TripPackage
    {
        [JsonIgnore]
        public string PackageType { get => P; set => P = value; }
        public string P { get; set; } = "";
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        [JsonIgnore]
        public decimal Height { get => H; set => H = value; }
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        public decimal H { get; set; }
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        [JsonIgnore]
        public decimal Width { get => Wi; set => Wi = value; }
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        public decimal Wi { get; set; }
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        [JsonIgnore]
        public decimal Length { get => L; set => L = value; }
        /// <summary>
        /// Dimensions in centimeters
        /// </summary>
        public decimal L { get; set; }
        /// <summary>
        /// Dimensions in centimeters cubed
        /// </summary>
        [JsonIgnore]
        public decimal Volume { get => V; set => V = value; }
        /// <summary>
        /// Dimensions in centimeters cubed
        /// </summary>
        public decimal V { get; set; }
        /// <summary>
        /// Could include number of boxes or containers
        /// </summary>
        [JsonIgnore]
        public decimal Pieces { get => Pi; set => Pi = value; }
        /// <summary>
        /// Could include number of boxes or containers
        /// </summary>
        public decimal Pi { get; set; }
        /// <summary>
        /// The weight of the load item
        /// </summary>
        [JsonIgnore]
        public decimal Weight { get => W; set => W = value; }
        /// <summary>
        /// The weight of the load item
        /// </summary>
        public decimal W { get; set; }
        /// <summary>
        /// The value of the load item e.g. for the purposes of calculating insurance
        /// </summary>
        [JsonIgnore]
        public decimal Value { get => Va; set => Va = value; }
        /// <summary>
        /// The value of the load item e.g. for the purposes of calculating insurance
        /// </summary>
        public decimal Va { get; set; }
        /// <summary>
        /// The 1st specific type of tax exempted from the item e.g. from some provinces in Canada this could be HST
        /// </summary>
        [JsonIgnore]
        public decimal Tax1 { get => T1; set => T1 = value; }
        /// <summary>
        /// The 1st specific type of tax exempted from the item e.g. from some provinces in Canada this could be HST
        /// </summary>
        public decimal T1 { get; set; }
        /// <summary>
        /// The 2nd specific type of tax exempted from the item e.g. from some provinces in Canada this could be GST
        /// </summary>
        [JsonIgnore]
        public decimal Tax2 { get => T2; set => T2 = value; }
        /// <summary>
        /// The 2nd specific type of tax exempted from the item e.g. from some provinces in Canada this could be GST
        /// </summary>
        public decimal T2 { get; set; }
        [JsonIgnore]
        public bool HasDocuments { get => Hd; set => Hd = value; }
        public bool Hd { get; set; }
        /// <summary>
        /// Orignal quantity quoted qty i.e. 40 palletts
        /// </summary>
        [JsonIgnore]
        public decimal Original { get => O; set => O = value; }
        /// <summary>
        /// Orignal quantity quoted qty i.e. 40 palletts
        /// </summary>
        public decimal O { get; set; }
        /// <summary>
        /// Orignal quantity quoted unit of measure (UoM) i.e. EA, PC, BOX, PL
        /// </summary>
        [JsonIgnore]
        public decimal Qh { get => Q; set => Q = value; }
        /// <summary>
        /// Orignal quantity quoted unit of measure (UoM) i.e. EA, PC, BOX, PL
        /// </summary>
        public decimal Q { get; set; }
        [JsonIgnore]
        public List<TripItem> Items { get => I; set => I = value; }
        public List<TripItem> I { get; set; } = new List<TripItem>();

        public TripPackage() { }
        /// <summary>
        /// Copies the fields one by one; Items is shared by reference, so both packages hold the
        /// same item list.
        /// </summary>
        public TripPackage(TripPackage p)
        {
            this.PackageType = p.PackageType;
            this.Height = p.Height;
            this.Width = p.Width;
            this.Length = p.Length;
            this.Volume = p.Volume;
            this.Pieces = p.Pieces;
            this.Weight = p.Weight;
            this.Value = p.Value;
            this.Tax1 = p.Tax1;
            this.Tax2 = p.Tax2;
            this.HasDocuments = p.HasDocuments;
            this.Original = p.Original;
            this.Qh = p.Qh;
            this.Items = p.Items;
        }
    }

    public static class StatusExtensions
    {
        /// <summary>
        /// Turns the older single status into the pair used now; UNDELIVERED becomes DELIVERED with
        /// the UNDELIVERED flag, DELETED sets WAS_DELETED, and any unknown value becomes UNKNOWN.
        /// </summary>
        public static (STATUS status, STATUS1 status1) FromIds1Status(this IDS1_STATUS status)
        {
             switch(status)
            {
                case IDS1_STATUS.UNSET:     return (STATUS.UNSET, STATUS1.UNSET);
                case IDS1_STATUS.NEW:       return (STATUS.NEW, STATUS1.UNSET);
                case IDS1_STATUS.ACTIVE:    return (STATUS.ACTIVE, STATUS1.UNSET);
                case IDS1_STATUS.DISPATCHED: return (STATUS.DISPATCHED, STATUS1.UNSET);
                case IDS1_STATUS.PICKED_UP:  return (STATUS.PICKED_UP, STATUS1.UNSET);
                case IDS1_STATUS.DELIVERED:  return (STATUS.DELIVERED, STATUS1.UNSET);
                case IDS1_STATUS.VERIFIED:   return (STATUS.VERIFIED, STATUS1.UNSET);
                case IDS1_STATUS.POSTED:     return (STATUS.POSTED, STATUS1.UNSET);
                case IDS1_STATUS.DELETED:    return (STATUS.DELETED, STATUS1.WAS_DELETED);
                case IDS1_STATUS.SCHEDULED:  return (STATUS.SCHEDULED, STATUS1.UNSET);
                case IDS1_STATUS.UNDELIVERED: return (STATUS.DELIVERED, STATUS1.UNDELIVERED);
                default:                     return (STATUS.UNKNOWN, STATUS1.UNSET);
             }
        }

        /// <summary>
        /// The int is narrowed to sbyte before the cast, so only its low byte is used; for example
        /// 256 is read as 0.
        /// </summary>
        public static (STATUS status, STATUS1 status1) FromIds1Status(this int status) => FromIds1Status((IDS1_STATUS)(sbyte)status);

        /// <summary>
        /// The LIMBO case with WAS_DELETED must come before the catch-all so a limbo trip that was
        /// deleted maps back to DELETED. Any status with no case, INVOICED included, becomes
        /// UNDELIVERED when that flag is set and UNSET otherwise.
        /// </summary>
        public static IDS1_STATUS ToIds1Status(this STATUS status, STATUS1 status1 )
 => status switch
            {
                STATUS.NEW => IDS1_STATUS.NEW,
                STATUS.ACTIVE => IDS1_STATUS.ACTIVE,
                STATUS.DISPATCHED => IDS1_STATUS.DISPATCHED,
                STATUS.PICKED_UP => IDS1_STATUS.PICKED_UP,
                STATUS.DELIVERED => IDS1_STATUS.DELIVERED,
                STATUS.POSTED => IDS1_STATUS.POSTED,
                STATUS.LIMBO when (status1 & STATUS1.WAS_DELETED) != 0 => IDS1_STATUS.DELETED,
                STATUS.DELETED => IDS1_STATUS.DELETED,
                STATUS.SCHEDULED => IDS1_STATUS.SCHEDULED,
                STATUS.VERIFIED => IDS1_STATUS.VERIFIED,
                STATUS.FINALISED => IDS1_STATUS.VERIFIED,
                _ => ((status1 & STATUS1.UNDELIVERED) == 0) ? IDS1_STATUS.UNSET : IDS1_STATUS.UNDELIVERED,
            };

        /// <summary>
        /// With no secondary status, a status that has no case of its own maps to UNSET.
        /// </summary>
        public static IDS1_STATUS ToIds1Status(this STATUS status ) => ToIds1Status(status, STATUS1.UNSET);
    }

    public static class TripExtensions
    {
        /// <summary>
        /// This array and the string array must stay in the same order as the STATUS values, since
        /// both are indexed by the enum number.
        /// </summary>
        public static readonly STATUS[] StatusAsArray = { STATUS.UNSET, STATUS.NEW, STATUS.ACTIVE, STATUS.DISPATCHED, STATUS.PICKED_UP, STATUS.DELIVERED,
                                 STATUS.VERIFIED,STATUS.POSTED, STATUS.INVOICED, STATUS.SCHEDULED, STATUS.FINALISED, STATUS.DELETED, STATUS.LIMBO, STATUS.UNKNOWN,
                                 STATUS.PAID };
        public static readonly string[] StatusAsStringArray = { "UNSET", "NEW", "ACTIVE", "DISPATCHED", "PICKED UP", "DELIVERED",
                                           "VERIFIED","POSTED", "INVOICED", "SCHEDULED", "FINALISED", "DELETED", "LIMBO", "UNKNOWN",
                                           "PAID"
                                         };
        /// <summary>
        /// Any value outside the array (0 to 14) is shown as UNKNOWN so the index stays in range.
        /// </summary>
        public static string AsString(this STATUS status) => StatusAsStringArray[(int)((int)status >= 0 && (int)status < StatusAsStringArray.Length ? status : STATUS.UNKNOWN)];
        /// <summary>
        /// Matching ignores case and outer spaces; PICKED UP needs its space, and text that matches
        /// nothing, or the word UNKNOWN itself, gives UNKNOWN. A null string throws.
        /// </summary>
        public static STATUS AsStatus(this string txt)
        {
            txt = txt.Trim().ToUpper();
            foreach (var s in StatusAsArray) if (s != STATUS.UNKNOWN && StatusAsStringArray[(int)s] == txt) return s;
            return STATUS.UNKNOWN;
        }
        /// <summary>
        /// Only these exact flag values have names; any other mix of flags shows as UNKNOWN.
        /// </summary>
        public static string AsString(this STATUS1 status) => status switch
            {
                STATUS1.INVOICED => "INVOICED",
                STATUS1.UNSET => "UNSET",
                STATUS1.CLAIMED => "CLAIMED",
                STATUS1.UNDELIVERED => "UNDELIVERED",
                STATUS1.CLAIMED | STATUS1.UNDELIVERED => "UNDELIVERED CLAIM",
                _ => "UNKNOWN"
            };
    }

    public class StatusRequest : List<STATUS>
    {
        public StatusRequest() : base() { }
    }
    /// <summary>
    /// A status filter that also narrows by location and service level.
    /// </summary>
    public class StatusAndLocationAndServiceLevel : StatusRequest
    {
        [JsonIgnore]
        public string Location { get => L; set => L = value; }
        public string L { get; set; } = "";
        [JsonIgnore]
        public string ServiceLevel { get => S; set => S = value; }
        public string S { get; set; } = "";

        public StatusAndLocationAndServiceLevel() : base() { }
        public StatusAndLocationAndServiceLevel(IEnumerable<STATUS> status, string location, string serviceLevel) : base() 
            { AddRange(status); Location = location; ServiceLevel = serviceLevel; }
    }
    /// <summary>
    /// A status report sent from a device for one trip; this type has no parameterless constructor,
    /// only the one that takes the program name.
    /// </summary>
    public class DeviceTripUpdate
    {
        public DeviceTripUpdate(string program)
        {
            Program = program;
        }
        /// <summary>
        /// So that the School knows which program is sending the trip update
        /// </summary>
        [JsonIgnore]
        public string Program { get => Pg; set => Pg = value; }
        /// <summary>
        /// So that the School knows which program is sending the trip update
        /// </summary>
        public string Pg { get; set; } = "";
        [JsonIgnore]
        public STATUS Status { get => St; set => St = value; }
        /// <summary>
        /// The status defaults to NEW, so an update that never sets it reports NEW.
        /// </summary>
        public STATUS St { get; set; } = STATUS.NEW;
        [JsonIgnore]
        public STATUS1 Status1 { get => St1; set => St1 = value; }
        public STATUS1 St1 { get; set; } = STATUS1.UNSET;
        [JsonIgnore]
        public string TripId { get => T; set => T = value; }
        public string T { get; set; } = "";
        [JsonIgnore]
        public DateTimeOffset UpdateTime { get => Ut; set => Ut = value; }
        /// <summary>
        /// MinValue on the time fields means no time was set.
        /// </summary>
        public DateTimeOffset Ut { get; set; } = DateTimeOffset.MinValue;
        [JsonIgnore]
        public double UpdateLatitude { get => Ulat; set => Ulat = value; }
        /// <summary>
        /// Coordinates default to 0, which cannot be told apart from a real reading at 0, 0.
        /// </summary>
        public double Ulat { get; set; }
        [JsonIgnore]
        public double UpdateLongitude { get => Ulng; set => Ulng = value; }
        public double Ulng { get; set; }
        /// <summary>
        /// Can optionally update the pieces for this trip
        /// </summary>
        [JsonIgnore]
        public decimal Pieces { get => P; set => P = value; }
        /// <summary>
        /// Can optionally update the pieces for this trip
        /// </summary>
        public decimal P { get; set; }
        /// <summary>
        /// Can optionally update the weight for this trip
        /// </summary>
        [JsonIgnore]
        public decimal Weight { get => W; set => W = value; }
        /// <summary>
        /// Can optionally update the weight for this trip
        /// </summary>
        public decimal W { get; set; }
        /// <summary>
        /// Can optionally include the reason this trip is undeliverable
        /// </summary>
        [JsonIgnore]
        public string UndeliverableNotes { get => U; set => U = value; }
        /// <summary>
        /// Can optionally include the reason this trip is undeliverable
        /// </summary>
        public string U { get; set; } = "";
        /// <summary>
        /// Can optionally include the image of the signature, either image or strokes
        /// </summary>
        [JsonIgnore]
        public Signature Signature { get => S; set => S = value; }
        /// <summary>
        /// Can optionally include the image of the signature, either image or strokes
        /// </summary>
        public Signature S { get; set; } = new Signature();
        /// <summary>
        /// Can optionally referencen this update
        /// </summary>
        [JsonIgnore]
        public string Reference { get => R; set => R = value; }
        /// <summary>
        /// Can optionally referencen this update
        /// </summary>
        public string R { get; set; } = "";
        /// <summary>
        /// THIS IS NOT USED CURRENTLY, direct IMAGE is for now........
        /// An id in the form; [&"context"]fileName[.fileType], every POD or POP can have unlimited documents e.g. pop.jpg, pic1.png, pic2.png, image[&"ID"]
        /// At the server these references are converted to index.uuid(image/png) when song to storage.
        /// Ids are acheived via the genericID file or an online source for guids if not available
        /// i.e. &3ff8f183-bef4-4192-8882-5a4029c94f73image[.pod][.jpg]
        /// where 3ff8f183-bef4-4192-8882-5a4029c94f73 is the trip id and if the context is needed like pod or pop for proof of pickup
        /// we can also include these within the string .pod  But because these are metadata fields, associated with the Trip at the server
        /// </summary>
        [JsonIgnore]
        public string PopPod { get => Pd; set => Pd = value; }
        /// <summary>
        /// THIS IS NOT USED CURRENTLY, direct IMAGE is for now........
        /// An id in the form; [&"context"]fileName[.fileType], every POD or POP can have unlimited documents e.g. pop.jpg, pic1.png, pic2.png, image[&"ID"]
        /// At the server these references are converted to index.uuid(image/png) when song to storage.
        /// Ids are acheived via the genericID file or an online source for guids if not available
        /// i.e. &3ff8f183-bef4-4192-8882-5a4029c94f73image[.pod][.jpg]
        /// where 3ff8f183-bef4-4192-8882-5a4029c94f73 is the trip id and if the context is needed like pod or pop for proof of pickup
        /// we can also include these within the string .pod  But because these are metadata fields, associated with the Trip at the server
        /// </summary>
        public string Pd { get; set; } = "";
        /// <summary>
        /// Free text notes from the driver about this trip.
        /// </summary>
        [JsonIgnore]
        public string DriverNotes { get => Drn; set => Drn = value; }
        public string Drn { get; set; } = "";
        [JsonIgnore]
        public DateTimeOffset WaitTimeStarTime { get => Wt; set => Wt = value; }
        /// <summary>
        /// The time the driver must wait until they can call into a warehouse or deliver a trip.
        /// </summary>
        public DateTimeOffset Wt { get; set; } = DateTimeOffset.MinValue;
        /// <summary>
        /// The wait time in seconds; it can be negative.
        /// </summary>
        [JsonIgnore]
        public int WaitTimeInSeconds { get => Ws; set => Ws = value; }
        /// <summary>
        /// The wait time in seconds. i.e. if this is a value of 30 then the driver has arrived 30 minutes ago
        /// if this is a very negative number and the time of the update is closing time, the driver need only come
        /// within 30 minuse of closing time.  This is a value that can be calculated by the dispatcher or by the driver
        /// depending on how tere app is showing the wait time
        /// </summary>
        public int Ws { get; set; }
        [JsonIgnore]
        public DateTimeOffset ArriveTime { get => At; set => At = value; }
        /// <summary>
        /// The time the driver believes they arrived at the pickup/dropoff location and the AA or IDS2 was able
        /// to determine the wait time (see Ws)
        /// </summary>
        public DateTimeOffset At { get; set; } = DateTimeOffset.MinValue;
    }
}
