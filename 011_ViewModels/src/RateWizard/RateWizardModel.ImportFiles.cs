/*
 * Imports service levels, zones and rates from tab-separated files into the wizard's collections
 * and then saves them. Each public import reads its file with ReadTabSeparatedFileIntoList, skips
 * the header row, builds objects from fixed column positions and stores them in an ImportRaw list.
 * It then merges them by name into the live collection and saves on a background task that the
 * caller waits for. Rate rows are first filtered against the ImportRaw package types, service
 * levels and zones, falling back to the current collections when those lists are empty, so
 * importing services and zones before rates lets rates refer to them. Rates are uploaded in
 * batches of 4000, after which package types are saved without those named by package refs. Each
 * import returns a success flag and a message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using XamlViewModel.Wpf;
using Protocol.Data;
using Ids;
using Utils;
using Utils.Windows;
using System.Threading.Tasks;
using AzureRemoteService;

namespace ViewModels.RateWizard
{
    public partial class RateWizardModel : ViewModelBase
    {
        /// <summary>
        /// Builds a new list of the packages whose Description matches no ref's
        /// CuttoffPackageReference; the input list itself is not changed and kept packages stay in
        /// their order. For example, packages A, B, C with one ref naming B give A, C, and B is
        /// only logged. Because each reference takes the first package with that description, a
        /// second package sharing the description stays unless Contains treats it as equal.
        /// </summary>
        private List<PackageType> RemovePackageRefsFromPackageTypes(List<PackageType> packages, List<PackageRef> refs)
        {
            List<PackageType> result = new List<PackageType>();
            List<PackageType> toRemove = new List<PackageType>();

            foreach (PackageRef pr in refs)
            {
                PackageType found = packages.Where(p => p.Description == pr.CuttoffPackageReference).FirstOrDefault();

                if (found != null)
                {
                    // A reference that appears more than once would otherwise put the same package
                    // into the removal list twice.
                    if (!toRemove.Where(p => p.Description == pr.CuttoffPackageReference).Any())
                    {
                        toRemove.Add(found);
                    }
                }
            }

            foreach (PackageType p in packages)
            {
                if (!toRemove.Contains(p))
                {
                    result.Add(p);
                }
                else
                {
                    Logging.WriteLogLine($"Not creating PackageType {p.Description}");
                }
            }

            return result;
        }
        /// <summary>
        /// Reads the service-level file and merges its rows into ServiceLevelObjects by name, then
        /// saves and reloads. Returns false with a message when the file has no data rows. An
        /// exception while reading is logged, and ok becomes false.
        /// </summary>
        public (bool,string) ImportServiceLevels()
        {
            Logging.WriteLogLine($"Importing Service Levels from {ImportFileNameServices}");
            bool ok = true;
            string resultText = string.Empty;
            List<ServiceLevel> sls = new List<ServiceLevel>();

            try
            {
                List<List<string>> lines = ReadTabSeparatedFileIntoList(ImportFileNameServices);
                // Row 0 is the header, so an empty file or a header-only file gives the "no data"
                // message, with its @1 placeholder replaced by the file name.
                if (lines.Count > 1)
                {
                    // Every current level is queued for deletion with its name moved into OldName
                    // and NewName blanked, and this is saved at once, before any row of the file
                    // is read.
                    if (EmptyServiceLevels)
                    {
                        Logging.WriteLogLine("Emptying ServiceLevels before importing");
                        ServiceLevelObjectsToDelete.Clear();
                        foreach (ServiceLevel p in ServiceLevelObjects)
                        {
                            p.OldName = p.NewName;
                            p.NewName = "";
                            ServiceLevelObjectsToDelete.Add(p);
                        }
                        SaveServiceLevels();
                    }
                    for (int i = 1; i < lines.Count; i++)
                    {
                        Logging.WriteLogLine("Processing line " + i.ToString());
                        List<string> words = lines[i];

                        ServiceLevel sl = new ServiceLevel();

                        // Columns used: 1 name, 2 sort order, 7 start time, 8 end time, 9 package
                        // types; the other columns are ignored. A row with fewer than ten columns
                        // throws here and ends the whole import in the catch below.
                        string item = words[1];
                        sl.NewName = item.Trim();
                        if (int.TryParse(words[2], out int sort))
                        {
                            // A non-numeric sort order leaves SortOrder at its default; in the
                            // default unchecked context a value outside 0 to 65535 wraps, so 65536
                            // becomes 0.
                            sl.SortOrder = (ushort)sort;
                        }

                        item = words[7];
                        sl.StartTime = parseWGPRTimeSpan(item);
                        item = words[8];
                        sl.EndTime = parseWGPRTimeSpan(item);
                        item = words[9];
                        // A blank cell or the literal "null" leaves PackageTypes unset;
                        // "Box||Envelope" gives two entries, and the empty pieces in "Box||||Bag"
                        // are dropped.
                        if (item.Trim().Length > 0 && item.Trim() != "null")
                        {
                            string[] pts = item.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                            sl.PackageTypes = new List<string>(pts);
                        }
                        // The file has no day columns, so every imported level runs Monday to
                        // Friday only.
                        sl.Sunday = false;
                        sl.Monday = true;
                        sl.Tuesday = true;
                        sl.Wednesday = true;
                        sl.Thursday = true;
                        sl.Friday = true;
                        sl.Saturday = false;

                        sls.Add(sl);
                    }
                    // Only a successful read replaces ImportRawServiceLevels; the rate filter
                    // later reads this list.
                    ImportRawServiceLevels = sls;
                }
                else
                {
                    ok = false;
                    resultText = FindStringResource("RateWizardTabImportErrorNoDataInFile");
                    resultText = resultText.Replace("@1", ImportFileNameServices);
                }
            }
            catch (Exception e)
            {
                Logging.WriteLogLine($"ERROR {e}");
                ok = false;
                resultText = e.Message;
            }

            // If reading failed, nothing is merged or saved.
            if (ok)
            {
                //before saving we need to be sure that, for new service levels, we're not about to overwrite an existing one with the same name
                foreach (ServiceLevel sl in ImportRawServiceLevels)
                {
                    // A level with the same NewName takes over the existing ServiceLevelId and
                    // replaces the old object instead of being added beside it; its OldName is set
                    // to the same name, while new names get no OldName here.
                    ServiceLevel serv = ServiceLevelObjects.Where(S => S.NewName == sl.NewName).FirstOrDefault();
                    if (serv != null)
                    {
                        sl.ServiceLevelId = serv.ServiceLevelId;
                        ServiceLevelObjects.Remove(serv);
                        sl.OldName = sl.NewName;
                    }
                    Logging.WriteLogLine($"Adding {sl.NewName} to ServiceLevels");
                    ServiceLevelObjects.Add(sl);
                }
                // Save and reload run on a thread-pool thread and the caller blocks until both
                // finish; an exception there comes out of WaitAll as an AggregateException,
                // outside the try above.
                Task.WaitAll(Task.Run(() =>
                {
                    SaveServiceLevels();
                    GetServiceLevels();
                }));
            }
            return (ok, resultText);
        }

        public (bool, string) ImportZones()
        {
            Logging.WriteLogLine($"Importing Zones from {ImportFileNameZones}");
            bool ok = true;
            string resultText = string.Empty;
            List<EditZone> zs = new List<EditZone>();

            try
            {
                List<List<string>> lines = ReadTabSeparatedFileIntoList(ImportFileNameZones);
                if (lines.Count > 1)
                {
                    // All current zones go into DeletedZones, Zones is emptied and saved, and only
                    // then are the file's rows read.
                    if (EmptyZones)
                    {
                        Logging.WriteLogLine("Emptying Zones before importing");
                        DeletedZones.Clear();
                        DeletedZones.AddRange(Zones);
                        Zones.Clear();
                        Execute_SaveZones(false);
                    }
                    for (int i = 1; i < lines.Count; i++)
                    {
                        Logging.WriteLogLine("Processing line " + i.ToString());
                        List<string> words = lines[i];
                        // Column 1 supplies both abbreviation and name, column 2 the sort index;
                        // the same ushort wrap applies to out-of-range values.
                        string item = words[1];
                        item = item.Trim();
                        EditZone z = new EditZone() { Abbreviation = item, Name = item };
                        item = words[2];
                        if(int.TryParse(item.Trim(), out int sort))
                        {
                            z.SortIndex = (ushort)sort;
                        }
                        zs.Add(z);
                    }
                    ImportRawEditZones = zs;
                }
                else
                {
                    ok = false;
                    resultText = FindStringResource("RateWizardTabImportErrorNoDataInFile");
                    resultText = resultText.Replace("@1", ImportFileNameZones);
                }
            }
            catch (Exception e)
            {
                Logging.WriteLogLine($"ERROR {e}");
                ok = false;
                resultText = e.Message;
            }

            if (ok)
            {
                //before saving we need to be sure that, for new zones, we're not about to overwrite an existing one with the same name
                foreach (EditZone ez in ImportRawEditZones)
                {
                    // Names are compared after trimming on both sides; a match hands its ZoneId to
                    // the imported zone and is replaced by it.
                    EditZone z = Zones.Where(Z => Z.Name.Trim() == ez.Name.Trim()).FirstOrDefault();
                    if (z != null)
                    {
                        ez.ZoneId = z.ZoneId;
                        Zones.Remove(z);
                    }
                    Logging.WriteLogLine("Adding " + ez.Name + " to Zones");
                    Zones.Add(ez);
                }
                // The caller is blocked until the zones are saved and reloaded.
                Task.WaitAll(Task.Run(() =>
                {
                    Execute_SaveZones(false);
                    GetZones();
                }));
            }
            return (ok, resultText);
        }

        public (bool,string) ImportRates()
        {
            Logging.WriteLogLine($"Importing Rates from {ImportFileNameRates}");
            bool ok = true;
            string resultText = string.Empty;
            // rmisByLocation keeps only the first rate for each package+service+from+to
            // combination, while rmsForDB keeps every row. Two rows "Box, Express, A, B" at 10 and
            // 12 put both in rmsForDB but only the 10 in the dictionary.
            Dictionary<string,RateMatrixItem> rmisByLocation = new Dictionary<string, RateMatrixItem>();
            List<RateMatrixItem> rmsForDB = new List<RateMatrixItem>();

            try
            {
                List<List<string>> lines = ReadTabSeparatedFileIntoList(ImportFileNameRates);
                if (lines.Count > 1)
                {
                    Logging.WriteLogLine($"ImportFileNameRates contains {lines.Count} lines");
                    // The filter checks names against the ImportRaw lists, but the lookups below
                    // use the live collections, so a row can pass the filter and still be logged
                    // here as missing.
                    lines = RemoveLinesForMissingPackagesServicesZones0Charge(lines);
                    for (int i = 1; i < lines.Count; i++)
                    {
                        List<string> words = lines[i];
                        string item = words[1];
                        string package = item.Trim();
                        PackageType pt = PackageTypeObjects.Where(P => P.Description == package).FirstOrDefault();
                        if (pt != null)
                        {
                            item = words[2];
                            string service = item.Trim();
                            // Service levels are found by OldName, not NewName, so a level only
                            // matches when its OldName holds the name used in the rate file.
                            ServiceLevel sl = ServiceLevelObjects.Where(S => S.OldName == service).FirstOrDefault();
                            if (sl != null)
                            {
                                item = words[3];
                                string fromZone = item.Trim();
                                // Zone names are compared exactly here, without trimming the
                                // stored name.
                                EditZone fz = Zones.Where(Z => Z.Name == fromZone).FirstOrDefault();
                                if (fz != null)
                                {
                                    item = words[4];
                                    string toZone = item.Trim();
                                    EditZone tz = Zones.Where(Z => Z.Name == toZone).FirstOrDefault();
                                    if (tz != null)
                                    {
                                        item = words[5];
                                        // decimal.TryParse uses the current culture; a value that
                                        // fails is logged and the row is skipped without failing
                                        // the import.
                                        if (decimal.TryParse(item.Trim(), out decimal value))
                                        {
                                            Logging.WriteLogLine("Creating a RateMatrixItem from " + package + ", " + service + ", " + fromZone + ", " + toZone + ", " + item);
                                            RateMatrixItem rmi = new RateMatrixItem()
                                            {
                                                FromZoneId = fz.ZoneId,
                                                ToZoneId = tz.ZoneId,
                                                PackageTypeId = pt.PackageTypeId,
                                                ServiceLevelId = sl.Id,
                                                Value = value
                                            };

                                            rmsForDB.Add(rmi);

                                            string location = package + "+" + service + "+" + fromZone + "+" + toZone;
                                            if (!rmisByLocation.ContainsKey(location))
                                            {
                                                rmisByLocation.Add(location, rmi);
                                            }
                                        }
                                        else
                                        {
                                            Logging.WriteLogLine("ERROR Can't convert " + item + " to a value - not creating a RateMatrixItem from " + package + ", " + service + ", " + fromZone + ", " + toZone + ", " + item);
                                        }
                                    }
                                    else
                                    {
                                        Logging.WriteLogLine("ERROR Can't find a Zone for " + toZone);
                                    }
                                }
                                else
                                {
                                    Logging.WriteLogLine("ERROR Can't find a Zone for " + fromZone);
                                }
                            }
                            else
                            {
                                Logging.WriteLogLine("ERROR Can't find a ServiceLevel for " + service);
                            }
                        }
                        else
                        {
                            Logging.WriteLogLine("ERROR Can't find a PackageType for " + package);
                        }
                    }
                    ImportRawRateMatrixItems = rmsForDB;
                    Logging.WriteLogLine($"ImportRawRateMatrixItems.Count: {ImportRawRateMatrixItems.Count}, rmisByLocation.Count: {rmisByLocation.Count}");
                }
                else
                {
                    ok = false;
                    resultText = FindStringResource("RateWizardTabImportErrorNoDataInFile");
                    resultText = resultText.Replace("@1", ImportFileNameRates);
                }
            }
            catch (Exception e)
            {
                Logging.WriteLogLine($"ERROR {e}");
                ok = false;
                resultText = e.Message;
            }

            // Nothing is uploaded when this file had no data or could not be read.
            if (ok && ImportRawRateMatrixItems.Count > 0)
            {
                Dictionary<string, string> strForPackRef = new Dictionary<string, string>();

                // Lanes are built only when package refs were imported and give at least one
                // formula; BuildLanes receives the first rate per location along with those
                // formulae.
                if (ImportRawPackageRefs.Count > 0)
                {
                    strForPackRef = BuildFormulaeFromPackageRefs();
                    if (strForPackRef.Count > 0)
                    {
                        _ = BuildLanes(rmisByLocation, strForPackRef);
                    }
                }

                Protocol.Data.RateMatrixItems items = new RateMatrixItems();
                
                Logging.WriteLogLine($"About to save {ImportRawRateMatrixItems.Count} RateMatrix items");

                // The local RateMatrixItems is replaced by every imported item, duplicates
                // included.
                RateMatrixItems.Clear();
                RateMatrixItems.AddRange(ImportRawRateMatrixItems);
                items.AddRange(ImportRawRateMatrixItems);
                List<RateMatrixItems> toSend = new List<RateMatrixItems>();

                // Items are split by index divided by 4000, so 9500 items form batches of 4000,
                // 4000 and 1500, uploaded in that order.
                int groupSize = 4000; // set your group size here
                var groups = ImportRawRateMatrixItems
                                   .Select((item, index) => new { Item = item, Index = index })
                                   .GroupBy(x => x.Index / groupSize)
                                   .Select(g => g.Select(x => x.Item).ToList())
                                   .ToList();

                if (groups != null
                    && groups.Count > 0)
                {
                    foreach (List<RateMatrixItem> rms in groups)
                    {
                        RateMatrixItems rmis = new RateMatrixItems();
                        rmis.AddRange(rms);
                        toSend.Add(rmis);
                    }
                }

                // Task.Run unwraps the async lambda, so WaitAll blocks the caller until every
                // batch is uploaded and package types are saved. Each awaited upload is followed
                // by a ten-second sleep, so three batches take at least thirty seconds.
                Task.WaitAll(Task.Run(async () =>
                {
                    Logging.WriteLogLine($"Saving {ImportRawRateMatrixItems.Count} RateMatrix Items");
                    int pageNum = 1;
                    foreach (RateMatrixItems piece in toSend)
                    {
                        Logging.WriteLogLine($"{pageNum}: Uploading {piece.Count} RateMatrix items");
                        await Azure.Client.RequestAddUpdateRateMatrixItems(piece);
                        System.Threading.Thread.Sleep(10000);
                        pageNum++;
                    }
                    Logging.WriteLogLine("Finished uploading RateMatrix items");
                    // Every current package type is flagged Deleted and queued for deletion; the
                    // steps below then remove the ref-matched types from PackageTypeObjects and
                    // clear the flag on the rest.
                    if (EmptyPackageTypes)
                    {
                        PackageTypeObjectsToDelete.Clear();
                        foreach (PackageType p in PackageTypeObjects)
                        {
                            p.Deleted = true;
                            PackageTypeObjectsToDelete.Add(p);
                        }
                    }
                    // This runs whether or not EmptyPackageTypes is set; with no package refs the
                    // list comes back unchanged.
                    PackageTypeObjects = RemovePackageRefsFromPackageTypes(PackageTypeObjects, ImportRawPackageRefs);
                    foreach (PackageType p in PackageTypeObjects)
                    {
                        // After this only the ref-matched types still carry Deleted, which matters
                        // when they were queued for deletion above.
                        p.Deleted = false;
                    }
                    SavePackageTypes();
                }));
            }
            return (ok, resultText);
        }

        /// <summary>
        /// Returns the header row plus each row whose package, service and both zones appear in the
        /// ImportRaw lists. Any empty ImportRaw list is filled from the matching live collection
        /// first, so later calls see those entries.
        /// </summary>
        private List<List<string>> RemoveLinesForMissingPackagesServicesZones0Charge(List<List<string>> lines)
        {
            List<List<string>> goodLines = new List<List<string>>();
            List<List<string>> badLines = new List<List<string>>();
            int numberSkipped = 0;

            if(ImportRawPackageTypes.Count == 0)
            {
                ImportRawPackageTypes.AddRange(PackageTypeObjects);
            }

            if (ImportRawServiceLevels.Count == 0)
            {
                ImportRawServiceLevels.AddRange(ServiceLevelObjects);
            }
            else
            {
                // When service levels were imported, OldName is set to NewName on each so that the
                // name list below, and the OldName lookup in ImportRates, match the imported
                // names.
                for(int i = 0; i < ImportRawServiceLevels.Count; i ++)
                {
                    ImportRawServiceLevels[i].OldName = ImportRawServiceLevels[i].NewName;
                }
            }

            if (ImportRawEditZones.Count == 0)
            {
                ImportRawEditZones.AddRange(Zones);
            }

            List<string> allPackageTypeDescriptions = ImportRawPackageTypes.Select(p => p.Description).ToList();
            List<string> allServiceLevelNames = ImportRawServiceLevels.Select(s => s.OldName).ToList();
            List<String> allZoneNames = ImportRawEditZones.Select(z => z.Name).ToList();

            // The header is kept so that callers can still start their loop at index 1.
            if (lines.Count > 0)
            {
                goodLines.Add(lines[0]);
            }

            numberSkipped = 0;
            foreach (List<string> line in lines.Skip(1))
            {
                // Cells are trimmed but stored names are not. A row with fewer than five columns
                // throws here, and ImportRates catches it as a failed import.
                if (allPackageTypeDescriptions.Contains(line[1].Trim())
                    && allServiceLevelNames.Contains(line[2].Trim())
                    && allZoneNames.Contains(line[3].Trim())
                    && allZoneNames.Contains(line[4].Trim()))
                {
                    goodLines.Add(line); 
                }
                else
                {
                    numberSkipped++;
                }
            }
            // For 101 lines with 10 rejected this logs "Skipped 10 lines of 100 leaving 90".
            Logging.WriteLogLine($"Skipped {numberSkipped} lines of {(lines.Count - 1)} leaving {(lines.Count - 1 - numberSkipped)} because package, service, from zone, or to zone weren't in the current data");
            return goodLines;
        }
    }
}
