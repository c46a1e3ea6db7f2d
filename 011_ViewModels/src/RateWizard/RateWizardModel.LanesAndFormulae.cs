/*
 * Turns imported rate-matrix data into lane-numbered pricing formulas, and also parses surcharge
 * formulas and packed package-reference strings and checks the header line of import files.
 * BuildFormulaeFromPackageRefs must run first: it groups ImportRawPackageRefs by base package into
 * ImportGroupedRawPackageRefs and writes one template per base package, with @Lane and @ValueN
 * placeholders. BuildLanes reads those groups and templates. For each package and service pair it
 * fills the placeholders with each zone pair's band rates, and it keeps each distinct filled
 * formula as a numbered lane. PutFormulaeIntoRateMatrixItems then combines a pair's lanes into one
 * formula. It writes that formula into every matching item in ImportRawRateMatrixItems and sets
 * each item's Value to its lane number, which GetLaneForRateMatrixItem finds by matching rates.
 * The Import lists are shared state; when they are empty, they are filled from the editor's own
 * package type, service level and zone lists.
 */
using ClosedXML.Excel;
using static ViewModels.Globals;
using Protocol.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows.Media;
using Utils.Windows;
using ViewModels.Trips.TripEntry;
using XamlViewModel.Wpf;

namespace ViewModels.RateWizard
{
    public partial class RateWizardModel : ViewModelBase
    {
        public bool LoadPriceMatrix { get; set; } = true;
        /// <summary>
        /// Both prefixes are copied from the main data context once, when the model is constructed,
        /// so a later change there is not seen here.
        /// </summary>
        public readonly string ACCOUNT_CHARGE_PREFIX = Globals.DataContext.MainDataContext.ACCOUNT_CHARGE_PREFIX;
        public readonly string SURCHARGE_PREFIX = Globals.DataContext.MainDataContext.SURCHARGE_PREFIX;
        public Charge SelectedSurchargeObject { get; set; } = null;

        /// <summary>
        /// These pieces join in this order around comma lists and a value, e.g. "If PackageType in
        /// (A) and Service Level in (B) and Surcharge Zone is (C) and TF Zone in (D) add 5 to
        /// Rate". The ParseSurchargeList methods choose the extended parser by looking for the
        /// "Service Level" text that FORMULA_PART_SL carries.
        /// </summary>
        public readonly string FORMULA_PART_PT = "If PackageType in (";
        public readonly string FORMULA_PART_SL = ") and Service Level in (";
        public readonly string FORMULA_PART_FTZONE = ") and Surcharge Zone is (";
        public readonly string FORMULA_PART_TFZONE = ") and TF Zone in (";
        public readonly string FORMULA_PART_VALUE = ") add ";
        public readonly string FORMULA_PART_END = " to Rate";
        public readonly string SURCHARGE_NAME_PT = "SC-PackageTypes-";
        public readonly string SURCHARGE_NAME_SL = "-ServiceLevels-";
        public readonly string SURCHARGE_NAME_FTZ = "-Surcharge-Zone-";
        public readonly string SURCHARGE_NAME_TFZ = "-TFZones-";
        public readonly string SURCHARGE_NAME_VALUE = "-Value-";
        public Dictionary<string, List<PackageType>> DictServiceLevelPackageTypes = new Dictionary<string, List<PackageType>>();
        public List<DisplayServiceLevel> DisplayServiceLevelObjects = new List<DisplayServiceLevel>();
        public List<PackageType> PackageTypeObjects = new List<PackageType>();
        public List<PackageType> PackageTypeObjectsToDelete = new List<PackageType>();
        public List<ServiceLevel> ServiceLevelObjects = new List<ServiceLevel>();
        public List<ServiceLevel> ServiceLevelObjectsToDelete = new List<ServiceLevel>();

        /// <summary>
        /// These are the expected first lines of the tab-separated import files. CheckHeader
        /// compares a file's first line with such a string exactly, so column order, spelling and
        /// the tab separators must all match.
        /// </summary>
        public readonly string HeaderPackageTypes = "resellerId\tpackageType\tsortIndex\taccountId\tbyWeight\tbyWeightWithCutoff\tcumulativeCutoffs\tcutoffWeight\t" +
            "cuttoffPackageReference\tformula\thidden\thourlyLabel\tinternalId\tisFormula\tisHourly\tlimitMultiplesToNextMin\tmax\tmin\tmultipleByWeightWithCutoff\t" +
            "usePiecesAsCutoff\tvalidServices\tweightMax\tweightMin\tpackageRefs";
        public readonly string HeaderServiceLevels = "resellerId\tserviceLevel\tsortIndex\tdeliveryTimeHours\tcolorR\tcolorG\tcolorB\tstartTimeHours\tendTimeHours\tvalidPackages";
        public readonly string HeaderZones = "resellerId\tzoneAbbrev\tsortIndex";
        public readonly string HeaderRates = "resellerId\tpackageType\tserviceLevel\tfromZone\ttoZone\tcharge";
        private readonly List<EditZone> DeletedZones = new List<EditZone>();
        //Dropdown for Service Level field in Price Matrix tab
        public ObservableCollection<string> ServiceLevelNamesForMatrix = new ObservableCollection<string>();
        public string PreviousServiceLevelForMatrix { get; set; } = string.Empty;

        public ObservableCollection<string> PackageTypeNamesForMatrix = new ObservableCollection<string>();
        
        public string PreviousPackageTypeForMatrix { get; set; } = string.Empty;
        public ObservableCollection<string> ActivePackageServicePairs { get; } = new ObservableCollection<string>();
        //Dropdown for condition field on Build Package Type tab
        public ObservableCollection<string> PricingObjects { get; } = new ObservableCollection<string>()
        {
            FindStringResource("RateWizardTabPriceMatrixComboObjectPieces"),
            FindStringResource("RateWizardTabPriceMatrixComboObjectWeight"),
            FindStringResource("RateWizardTabPriceMatrixComboObjectMileage")
        };
        //Dropdown for condition field on Price Matrix tab
        public ObservableCollection<string> Conditions { get; } = new ObservableCollection<string>() { ">", ">=", "=", "<=", "<" };

        //Dropdown for logical operators for rule groups
        public ObservableCollection<string> LogicalOps { get; } = new ObservableCollection<string>() { "     ", " And ", " Or " };

        //Dropdown for duplicating & deleting lanes
        public ObservableCollection<string> Lanes { get; } = new ObservableCollection<string>() { " " };
        public ObservableCollection<string> RemoveLanes { get; } = new ObservableCollection<string>();

        /// <summary>
        /// SdRates enumerates its keys in sorted order.
        /// </summary>
        public readonly SortedDictionary<string, List<LocalRateMatrixItem>> SdRates = new SortedDictionary<string, List<LocalRateMatrixItem>>();
        public readonly List<LocalRateMatrixItem> CurrentlyLoadedRates = new List<LocalRateMatrixItem>();
        public readonly List<string> ModifiedRateNames = new List<string>();

        public List<Brush> BackgroundBrushes = new List<Brush>() { Brushes.LightGray, Brushes.LightGreen, Brushes.LightBlue, Brushes.LightPink,
         Brushes.LightYellow, Brushes.LightSalmon };
        public Dictionary<string, List<LocalRateMatrixItem>> DictLanes { get; } = new Dictionary<string, List<LocalRateMatrixItem>>();
        public Dictionary<string, string> DictFullFormulas { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Keys of rmisByLocation have the form "package+service+fromZone+toZone", and formulae
        /// maps each base package to its template. The result maps "package+service+" to that
        /// pair's distinct filled formulas. Each formula's "Lane = N" line gives its lane number,
        /// starting at 1 in the order the formulas are first seen.
        /// </summary>
        private Dictionary<string, List<string>> BuildLanes(Dictionary<string, RateMatrixItem> rmisByLocation, Dictionary<string, string> formulae)
        {
            // With a degree of one, the loop body runs for one key at a time, so the shared lane
            // lists are never changed by two keys at once.
            var po = new ParallelOptions() { MaxDegreeOfParallelism = 1 };

            Dictionary<string, List<string>> populatedLanes = new();

            foreach (var basePackageName in formulae.Keys)
            {
                // For base "Box" and keys "Box+SDN+A+B" and "Box+RUSH+A+C", this yields "SDN" and
                // "RUSH". Distinct keeps the Add below from meeting a duplicate key for one
                // package.
                List<string> foundServices = rmisByLocation.Keys.Where(k => k.StartsWith(basePackageName + "+")).Select(k => k.Split('+')[1]).Distinct().ToList();

                foreach (var serviceLevel in foundServices)
                {
                    string keyService = basePackageName + "+" + serviceLevel + "+";
                    populatedLanes.Add(keyService, new());
                    var rmiKeys = rmisByLocation.Keys.Where(k => k.StartsWith(keyService)).ToList();
                    if (rmiKeys != null)
                    {
                        string current = string.Empty;
                        Parallel.ForEach(rmiKeys, po, rmiKey =>
                        {
                            current = rmiKey;
                            string[] splitI = rmiKey.Split(["+"], StringSplitOptions.RemoveEmptyEntries);
                            // Only keys with exactly four non-empty parts are priced; any other
                            // key is passed over.
                            if (splitI.Length == 4)
                            {//STANDARD >>> 1000000+SDN (1000000), SDN (3)+ 100 lb, Up to 100 lb, SDN (0)+ 100 lb, Up to 100 lb
                                // This keeps the service level and both zones, e.g. "+SDN+A+B".
                                // Appending it to each band's cutoff package reference finds that
                                // band's rate for the same service and zone pair.
                                string toAndFromZones = "+" + splitI[1] + "+" + splitI[2] + "+" + splitI[3];
                                //Set formula string to the lowest weight (default) - don't force them to go above the lowest weight
                                List<PackageRef> prs = ImportGroupedRawPackageRefs[basePackageName].OrderBy(P => P.CutoffWeight).ToList();
                                // The template is reread for every key, so placeholders filled for
                                // one zone pair never carry over to the next.
                                string formula = formulae[basePackageName];

                                // The index plus one matches the @Value numbering in the template,
                                // because both sort the same group by ascending CutoffWeight.
                                for (int i = 0; i < prs.Count; i++)
                                {
                                    PackageRef pr = prs[i];
                                    string cutoffPackageKey = pr.CuttoffPackageReference + toAndFromZones;
                                    if (rmisByLocation.ContainsKey(cutoffPackageKey))
                                    {
                                        // If the lowest band's rate is zero, filling stops and
                                        // placeholders remain, so the check below drops this zone
                                        // pair from the lanes.
                                        if (rmisByLocation[cutoffPackageKey].Value == 0 && i == 0)
                                        {
                                            break;
                                        }
                                        // The trailing newline keeps @Value1 from also matching
                                        // @Value10 once there are ten or more cutoffs, since
                                        // "@Value1" is a prefix of it.
                                        formula = formula.Replace(string.Format("@Value{0}\n", i + 1), rmisByLocation[cutoffPackageKey].Value.ToString() + "\n");
                                    }
                                    else
                                    {
                                        // A missing band leaves its @Value placeholder in place,
                                        // so this zone pair also adds no lane.
                                        Logging.WriteLogLine("Can't find " + rmiKey + " in rmisByLocation");
                                    }
                                }
                                // Only a template with every band filled is turned into a lane.
                                if (!formula.Contains("@Value"))
                                {
                                    // The template starts "Lane = @Lane", so splitL[1] is the
                                    // whole body after the placeholder. Two zone pairs with the
                                    // same band rates have identical bodies.
                                    string[] splitL = formula.Split(["@Lane"], StringSplitOptions.RemoveEmptyEntries);
                                    if (populatedLanes[keyService].Count == 0)
                                    {
                                        formula = formula.Replace("@Lane", "1");
                                        populatedLanes[keyService].Add(formula);
                                    }
                                    else
                                    {
                                        bool found = false;
                                        foreach (string k in populatedLanes[keyService])
                                        {
                                            // A zone pair whose body matches an existing lane
                                            // reuses it. E.g. rates (10, 20), (10, 20) and (15,
                                            // 25) give lanes 1 and 2, not three lanes.
                                            if (k.EndsWith(splitL.Length > 1 ? splitL[1] : formula))
                                            {
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (!found)
                                        {
                                            // A new lane takes the next number, so lanes are
                                            // numbered 1, 2, 3 in the order the distinct rate sets
                                            // are first met.
                                            formula = formula.Replace("@Lane", (populatedLanes[keyService].Count + 1).ToString());
                                            populatedLanes[keyService].Add(formula);
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
            }
            // Lanes are complete only after every key has been seen, so they are written back to
            // the items here, once per call.
            PutFormulaeIntoRateMatrixItems(populatedLanes, rmisByLocation);
            return populatedLanes;
        }
        /// <summary>
        /// Only pairs that have both lanes and matching items in ImportRawRateMatrixItems are
        /// written. Every item of such a pair gets the same combined formula.
        /// </summary>
        private void PutFormulaeIntoRateMatrixItems(Dictionary<string, List<string>> populatedLanes, Dictionary<string, RateMatrixItem> rmisByLocation)
        {
            var rmisByPackageService = GetRmisByPackageService();

            foreach (var key in populatedLanes.Keys)
            {
                // This works because both dictionaries build their keys in the same
                // "package+service+" shape, so a base package name must equal a package type's
                // Description and the service name must equal a service level's OldName.
                if (rmisByPackageService.ContainsKey(key) && populatedLanes.ContainsKey(key) && populatedLanes[key].Count > 0)
                {
                    string[] splitP = key.Split(["+"], StringSplitOptions.RemoveEmptyEntries);
                    // The template marks cumulative packages with a "Cumulative = 1" line, so the
                    // first lane shows whether the whole pair is cumulative.
                    bool cumulative = populatedLanes[key][0].ToLower().Contains("cumulative");
                    string finalFormula = EvaluateRateFormulaHelper.BuildFullFormula(populatedLanes[key], cumulative);
                    // The combined formula must carry a "Lane = 1" line; one is added at the front
                    // when BuildFullFormula's output lacks it.
                    if (!finalFormula.Contains("Lane = 1" + "\n"))
                    {
                        finalFormula = "Lane = 1" + "\n" + finalFormula;
                    }

                    foreach (RateMatrixItem rmi in rmisByPackageService[key])
                    {
                        rmi.Formula = finalFormula;
                        //Find that rmi in ImportRawRateMatrixItems and set its value to the lane

                        RateMatrixItem? rmi2 = ImportRawRateMatrixItems.Where(r => r.PackageTypeId == rmi.PackageTypeId && r.ServiceLevelId == rmi.ServiceLevelId && r.FromZoneId == rmi.FromZoneId && r.ToZoneId == rmi.ToZoneId).FirstOrDefault();
                        // The first raw item with the same package, service and both zone ids is
                        // updated. Its Value then holds a lane number, not a price.
                        if (rmi2 != null)
                        {
                            rmi2.Formula = finalFormula;
                            List<PackageRef> prs = ImportGroupedRawPackageRefs[splitP[0]];
                            rmi2.Value = GetLaneForRateMatrixItem(rmi2, rmisByLocation, prs, populatedLanes[key]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Example: bands at 100 and 200 with rates 10 and 20 for this zone pair. The method finds
        /// the first lane containing "Then\nTotal = 10\n" and either "Then\nTotal = 20\n" or " *
        /// 20\n", then reads N from its "Lane = N" line. It returns 0 when no lane matches or the
        /// matching lane lacks that line.
        /// </summary>
        private int GetLaneForRateMatrixItem(RateMatrixItem rmi, Dictionary<string, RateMatrixItem> rmisByLocation, List<PackageRef> prs, List<string> populatedLanes)
        {//Sets a rate matrix item to its correct lane value based on matching formulae for the package ref list
            int lane = 0;
            // These fills let the method work when no import has filled the raw lists, by
            // resolving ids against the editor's current objects.
            if (ImportRawPackageTypes.Count == 0)
            {
                ImportRawPackageTypes.AddRange(PackageTypeObjects);
            }
            if (ImportRawServiceLevels.Count == 0)
            {
                ImportRawServiceLevels.AddRange(ServiceLevelObjects);
            }
            if (ImportRawEditZones.Count == 0)
            {
                ImportRawEditZones.AddRange(Zones);
            }
            // An id with no match gives null, which the concatenation below turns into an empty
            // part, so the lookups then miss.
            string serviceLevel = ImportRawServiceLevels.Where(s => s.ServiceLevelId == rmi.ServiceLevelId).Select(s => s.OldName).FirstOrDefault();
            string fromZone = ImportRawEditZones.Where(z => z.ZoneId == rmi.FromZoneId).Select(z => z.Name).FirstOrDefault();
            string toZone = ImportRawEditZones.Where(z => z.ZoneId == rmi.ToZoneId).Select(z => z.Name).FirstOrDefault();
            string finalRelativeKey = "+" + serviceLevel + "+" + fromZone + "+" + toZone;
            // Rates are gathered in the same ascending order the lanes were filled in. Bands
            // without a rate are simply left out.
            prs = prs.OrderBy(p => p.CutoffWeight).ToList();//make sure the formula starts with the smallest
            List<decimal> ratesForFinalRelativeKey = new List<decimal>();
            foreach (PackageRef pr in prs)
            {
                string cutoffKey = pr.CuttoffPackageReference + finalRelativeKey;
                if (rmisByLocation.ContainsKey(cutoffKey))
                {
                    ratesForFinalRelativeKey.Add(rmisByLocation[cutoffKey].Value);
                    Logging.WriteLogLine(string.Format("Found {0} Value: {1}", cutoffKey, rmisByLocation[cutoffKey].Value));
                }
            }
            // If no band rate was found, nothing can fail the check, and the first lane is
            // returned. Rates are written with the same decimal ToString as BuildLanes, so the
            // text compares exactly.
            foreach (string formula in populatedLanes)
            {
                bool matched = true;
                foreach (decimal rv in ratesForFinalRelativeKey)
                {
                    // The rate must appear as a whole value at the end of a band's Total line.
                    // The first lane that passes wins.
                    if (!formula.Contains("Then\nTotal = " + rv.ToString() + "\n") && !formula.Contains(" * " + rv.ToString() + "\n"))
                    {
                        matched = false;
                        break;
                    }
                }
                if (matched)
                {//Get the lane from the beginning of the formula
                    if (formula.StartsWith("Lane = "))
                    {
                        // Splitting on "Lane = " drops the empty piece before it, so element 0
                        // starts with the number, and the line break ends it.
                        string[] laneSplit = formula.Split(["Lane = "], StringSplitOptions.RemoveEmptyEntries);
                        laneSplit = laneSplit[0].Split(['\n']);
                        Logging.WriteLogLine("Found lane " + laneSplit[0]);
                        // An unparsable number leaves lane at 0.
                        _ = int.TryParse(laneSplit[0].Trim(), out lane);
                    }
                    break;
                }
            }
            return lane;
        }
        /// <summary>
        /// Builds the cross product of package types and service levels, keyed
        /// "Description+OldName+", and keeps only pairs with at least one rate matrix item.
        /// </summary>
        private Dictionary<string, List<RateMatrixItem>> GetRmisByPackageService()
        {
            Dictionary<string, List<RateMatrixItem>> rmisByPackageService = new();
            //note: this ensures only the populated pairs are remembered
            if (ImportRawPackageTypes.Count == 0)
            {
                ImportRawPackageTypes.AddRange(PackageTypeObjects);
            }
            if (ImportRawServiceLevels.Count == 0)
            {
                ImportRawServiceLevels.AddRange(ServiceLevelObjects);
            }
            foreach (var pt in ImportRawPackageTypes)
            {
                foreach (var sl in ImportRawServiceLevels)
                {
                    // This is the same key shape that BuildLanes uses for a package and service
                    // pair.
                    string key = pt.Description + "+" + sl.OldName + "+";
                    List<RateMatrixItem> foundRmis = ImportRawRateMatrixItems.Where(r => r.PackageTypeId == pt.PackageTypeId && r.ServiceLevelId == sl.ServiceLevelId).ToList();
                    if (foundRmis != null && foundRmis.Count > 0)
                    {
                        // If two pairs produce the same key, the first pair's items are kept.
                        if (!rmisByPackageService.ContainsKey(key))
                        {
                            rmisByPackageService.Add(key, foundRmis);
                        }
                    }
                }
            }
            return rmisByPackageService;
        }
        private Dictionary<string, string> BuildFormulaeFromPackageRefs()
        {
            Dictionary<string, string> formulaeFromPackageRefs = new();

            // Refs are appended to any groups already present, and the groups are left in place
            // for BuildLanes to read.
            foreach (PackageRef pr in ImportRawPackageRefs)
            {
                Logging.WriteLogLine(string.Format("PackageRef: {0}", pr));
                if (!ImportGroupedRawPackageRefs.ContainsKey(pr.BasePackageName))
                {
                    ImportGroupedRawPackageRefs.Add(pr.BasePackageName, new List<PackageRef>());
                }
                ImportGroupedRawPackageRefs[pr.BasePackageName].Add(pr);
            }
            // This pass only logs each group in cutoff order.
            foreach (string basePackage in ImportGroupedRawPackageRefs.Keys)
            {
                Logging.WriteLogLine("Looking at " + basePackage);
                var sorted = ImportGroupedRawPackageRefs[basePackage].OrderBy(P => P.CutoffWeight).ToList();
                foreach (var item in sorted)
                {
                    Logging.WriteLogLine(string.Format("\t{0}", item));
                }
            }
            //Desired format is as follows:
            /*
			Lane = 1
			If Weight < 100 Then
			Total =@Value1
			Else If Weight < 200 Then
			Total = @Value2
			Endif
			Result = Total
            */
            foreach (var basePackage in ImportGroupedRawPackageRefs.Keys)
            {
                string packageType = string.Empty;
                string newFormula = string.Empty;
                // A base package without a package type of the same Description still gets an
                // entry, but its formula is an empty string.
                PackageType? myPkgType = PackageTypeObjects.Where(P => P.Description == basePackage).FirstOrDefault();
                if (myPkgType != null)
                {//based on what they have in CreatePackageType
                    Logging.WriteLogLine("Looking at " + basePackage);
                    // Cutoffs compare against the piece count or the weight, e.g. "If Pieces < 5"
                    // versus "If Weight < 100".
                    if (myPkgType.UsePiecesForCutoffs)
                    {//measured in pieces or weight - use this one
                        packageType = "Pieces";
                    }
                    else
                    {
                        packageType = "Weight";
                    }
                    List<PackageRef> listPR = ImportGroupedRawPackageRefs[basePackage].OrderBy(P => P.CutoffWeight).ToList();
                    // BuildLanes replaces @Lane with the lane number once every @Value placeholder
                    // has been filled.
                    newFormula += "Lane = @Lane" + "\n";

                    if (myPkgType.Cumulative)
                    {
                        // PutFormulaeIntoRateMatrixItems looks for this "Cumulative" text to
                        // decide how to combine the lanes.
                        newFormula += "Cumulative = 1" + "\n";
                    }

                    newFormula += "Total = 0" + "\n";
                    // The counter gives the N of @ValueN, so N follows each band's place in the
                    // sorted list.
                    int counter = 1;
                    foreach (PackageRef pr in listPR)
                    {
                        Logging.WriteLogLine("\tLooking at " + pr.CuttoffPackageReference);

                        if (myPkgType.Cumulative)
                        {
                            if (counter == 1)
                            {
                                // The lowest band is always a fixed total, even for cumulative
                                // packages.
                                newFormula += string.Format("If {0} < {1} Then" + "\n" + "Total = @Value{2}" + "\n" + "Endif" + "\n", packageType, pr.CutoffWeight, counter++);
                            }
                            else
                            {
                                // Each band is a separate If block and pricing takes the first
                                // band whose condition holds; with ascending cutoffs, that is the
                                // smallest cutoff above the quantity.
                                newFormula += string.Format("// Else" + "\n" + "If {0} < {1} Then" + "\n" + "Total = 0 + {0} * @Value{2}" + "\n" + "Endif" + "\n",
                                  packageType, pr.CutoffWeight, counter++);
                            }
                        }
                        else
                        {
                            if (counter == 1)
                            {
                                newFormula += string.Format("If {0} < {1} Then" + "\n" + "Total = @Value{2}" + "\n" + "Endif" + "\n", packageType, pr.CutoffWeight, counter++);
                            }
                            else
                            {
                                //"Else" isn't supported and commented out
                                newFormula += string.Format("// Else" + "\n" + "If {0} < {1} Then" + "\n" + "Total = @Value{2}" + "\n" + "Endif" + "\n", packageType, pr.CutoffWeight, counter++);
                            }
                        }
                    }
                    // This line returns the total worked out by the If blocks above.
                    newFormula += "Result = Total" + "\n";
                }
                // This is stored even when it is empty, so every grouped base package has a key in
                // the result.
                formulaeFromPackageRefs[basePackage] = newFormula;
                Logging.WriteLogLine("Formula:\n" + newFormula.Replace("\n", " ") + "\n");
            }
            return formulaeFromPackageRefs;
        }
        /// <summary>
        /// Reads the zone-members file named by ImportFileNameZoneMembers as tab-separated rows.
        /// </summary>
        public void ImportZoneMembers()
        {
            Logging.WriteLogLine("Importing Zone Members from " + ImportFileNameZoneMembers);
            try
            {
                List<List<string>> ValuesSplit = ReadTabSeparatedFileIntoList(ImportFileNameZoneMembers);
                // Row 0 is the header and is skipped. The zone name is taken from the second
                // column.
                for (int i = 1; i < ValuesSplit.Count; i++)
                {
                    Logging.WriteLogLine("Processing line " + i);
                    List<string> splitterLine = ValuesSplit[i];
                    string zoneName = splitterLine[1];
                    zoneName = zoneName.Trim();
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a row with fewer than two columns, is logged and not
                // rethrown.
                Logging.WriteLogLine(string.Format("ERROR {0}", e));
            }
        }
        public (bool, string) CheckHeader(string filePath, string header)
        {
            bool passed = true;
            string result = string.Empty;
            try
            {
                using StreamReader sr = new(filePath);
                string? s;
                // Only the first line is read; the loop always ends after it. An empty file never
                // enters the loop, so it passes.
                while ((s = sr.ReadLine()) != null)
                {
                    if (s != header)
                    {
                        result = FindStringResource("RateWizardTabImportErrorHeader");
                        result = result.Replace("@1", filePath);
                        passed = false;
                    }
                    break;
                }
            }
            catch (Exception e)
            {
                // Failing to open or read the file counts as a failed check, and the exception
                // message is added to the text.
                passed = false;
                result = FindStringResource("RateWizardTabImportErrorOpen");
                result = result.Replace("@1", filePath) + "\nError: " + e.Message;
            }
            return (passed, result);
        }

        /// <summary>
        /// Formulas with "Service Level" go to the extended parser, where package types are Item1.
        /// Other formulas go to the plain parser, where package types are also Item1.
        /// </summary>
        internal static List<string> ParseSurchargeListPts(Charge charge)
        {
            List<string> packageTypes;
            if (charge.Formula.Contains("Service Level"))
            {
                packageTypes = PriceTripHelper.ParseSurchargeFormulaExtended(charge.Formula).Item1;
            }
            else
            {
                packageTypes = PriceTripHelper.ParseSurchargeFormula(charge.Formula).Item1;
            }
            return packageTypes;
        }

        internal static List<string> ParseSurchargeListSLs(Charge charge)
        {
            // A formula without "Service Level" has no service-level list, so the result is empty,
            // not null.
            List<string> serviceLevels = new();
            if (charge.Formula.Contains("Service Level"))
            {
                serviceLevels = PriceTripHelper.ParseSurchargeFormulaExtended(charge.Formula).Item2;
            }
            return serviceLevels;
        }

        /// <summary>
        /// Surcharge zones are Item3 of the extended parse but Item2 of the plain one, because the
        /// plain form has no service-level list before them.
        /// </summary>
        internal static List<string> ParseSurchargeListFZs(Charge charge)
        {
            List<string> surchargeZones;
            if (charge.Formula.Contains("Service Level"))
            {
                surchargeZones = PriceTripHelper.ParseSurchargeFormulaExtended(charge.Formula).Item3;
            }
            else
            {
                surchargeZones = PriceTripHelper.ParseSurchargeFormula(charge.Formula).Item2;
            }
            return surchargeZones;
        }

        /// <summary>
        /// The last list in the formula is Item4 of the extended parse and Item3 of the plain one.
        /// </summary>
        internal static List<string> ParseSurchargeListTZs(Charge charge)
        {
            List<string> zones;
            if (charge.Formula.Contains("Service Level"))
            {
                zones = PriceTripHelper.ParseSurchargeFormulaExtended(charge.Formula).Item4;
            }
            else
            {
                zones = PriceTripHelper.ParseSurchargeFormula(charge.Formula).Item3;
            }
            return zones;
        }

        /// <summary>
        /// Records are separated by "-||-", and fields within a record by "-000-". E.g.
        /// "ref-000-Box-000-null-000-Box 100-000-100" gives base "Box", an empty account, cutoff
        /// reference "Box 100" and cutoff weight 100.
        /// </summary>
        internal static List<PackageRef> ParsePackageRef(string raw)
        {
            List<PackageRef> refs = new();
            string[] lista = raw.Split(new string[] { "-||-" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string a in lista)
            {
                string[] listB = a.Split(new string[] { "-000-" }, StringSplitOptions.RemoveEmptyEntries);
                // Records without exactly five fields are dropped.
                if (listB.Length == 5)
                {
                    //index 0 is 'ref'
                    PackageRef pr = new()
                    {
                        BasePackageName = listB[1].Trim(),
                        AccountId = listB[2].Trim() != "null" ? listB[2].Trim() : "",
                        CuttoffPackageReference = listB[3].Trim()
                    };

                    // A weight that is not a number leaves CutoffWeight unset, but the ref is
                    // still added.
                    if (decimal.TryParse(listB[4].Trim(), out decimal cutoffWeightDC))
                    {
                        pr.CutoffWeight = cutoffWeightDC;
                    }

                    Logging.WriteLogLine(string.Format("PackageRef: {0}", pr));
                    refs.Add(pr);
                }
            }
            return refs;
        }
    }
}
