/*
 * Completes a trip's pickup or delivery address after a company is picked from autocomplete. The
 * lowercased CurrentAddress is looked up first in the account's detailed addresses, then in the
 * global ones. The selection in trvm.Tmp fills company, suite, street, city and location barcode
 * straight away. When a company detail is found, the latest stored address is awaited and used if
 * it is complete; otherwise the detail's own fields are used. Country and region text is
 * normalized through CountriesRegions, and on every path the province combo box is refreshed on
 * the UI thread at the end.
 */
using EvveRen;
using SyviDex;
using Protocol.Data;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Utils;

namespace ViewModels.Trips.TripEntry
{
    public partial class TripEntry : Page, IDisposable
    {
        /// <summary>
        /// Fills in the pickup or delivery address fields for the company
        /// selected from the autocomplete, preferring the company's latest
        /// address when it is complete.
        /// </summary>
        /// <param name="location">The selected location from autofill</param>
        /// <param name="type">Identifies what side we are updating</param>
        public async Task UpdateLocation(string location, string type)
        {
            string selectedAccount = Model.SelectedAccount;
            CompanyDetail cd = null;
            // The account dictionary is checked before the global one, so a key present in both
            // resolves to the account's detail; if neither holds it, cd stays null and only the
            // autocomplete values are applied.
            if (Model.DetailedAddresses.ContainsKey(CurrentAddress.ToLower()))
            {
                cd = Model.DetailedAddresses[CurrentAddress.ToLower()];
                selectedAccount = Model.SelectedAccount;
            }
            else if (Model.GlobalAddressesModel.GlobalDetailedAddresses.ContainsKey(CurrentAddress.ToLower()))
            {
                cd = Model.GlobalAddressesModel.GlobalDetailedAddresses[CurrentAddress.ToLower()];
            }

            // The side is chosen by comparing type with the translated word for Pickup; any other
            // value, null included, takes the delivery branch.
            if (type == Translation.Get("Pickup"))
            {
                ((SearchesUpdatePickupLocation)trvm).found = true;
                // trvm.Tmp is cast to CompanyByAccountAndCompanyName for the name and barcode, so
                // a Tmp of another type throws InvalidCastException here.
                Model.PickupCompany = ((CompanyByAccountAndCompanyName)trvm.Tmp).CompanyName;
                Model.PickupSuite = trvm.Tmp.Suite;
                Model.PickupStreet = trvm.Tmp.AddressLine1;
                Model.PickupCity = trvm.Tmp.City;
                Model.PickupLocation = ((CompanyByAccountAndCompanyName)trvm.Tmp).LocationBarcode;

                if (cd != null)
                {
                    // The country is set from the company record and its change handler runs
                    // before the await; the latest address's country may replace it below.
                    Model.PickupCountry = CountriesRegions.GetCountryName(cd.Company.Country);
                    Model.WhenPickupCountryChanges();

                    // We want to load the most Valid company address
                    CompanyAddress latestcomp = await Model.GetLatestAddress(cd.Company.CompanyNumber);
                    // A latest address is used only if it is non-null and has both a non-blank
                    // company name and a non-blank region; otherwise the company detail's fields
                    // are used instead.
                    if (latestcomp != null && latestcomp.CompanyName.IsNotNullOrWhiteSpace() && latestcomp.Region.IsNotNullOrWhiteSpace())
                    {
                        Model.PickupSuite = latestcomp.Suite;
                        Model.PickupStreet = latestcomp.AddressLine1;
                        Model.PickupCity = latestcomp.City;
                        Model.PickupLocation = latestcomp.LocationBarcode;
                        Model.PickupPostalZip = latestcomp.PostalCode;
                        Model.PickupAddressNotes = cd.Company.Notes;
                        // A zone already entered is kept; otherwise the latest address's zone is
                        // tried, then the zone on the company detail's address.
                        if (Model.PickupZone.IsNullOrWhiteSpace())
                        {
                            Model.PickupZone = latestcomp.ZoneName;
                            if (Model.PickupZone.IsNullOrWhiteSpace())
                            {
                                Model.PickupZone = cd.Address.ZoneName;
                            }
                        }
                        Model.PickupCountry = CountriesRegions.GetCountryName(latestcomp.Country);
                        Model.WhenPickupCountryChanges();
                        if (CountriesRegions.Countries.Contains(CountriesRegions.GetCountryName(Model.PickupCountry)))
                        {
                            // For a listed country, a FindRegionForCountry match is used first,
                            // then the abbreviation lookup, and the raw region text is kept if
                            // that lookup returns blank; an unlisted country takes the raw region
                            // unchanged.
                            var regionMatch = CountriesRegions.FindRegionForCountry(latestcomp.Region, Model.PickupCountry);
                            string region = regionMatch.Item1;
                            bool found = regionMatch.Item2;
                            if (found) Model.PickupProvState = region;
                            else
                            {
                                region = CountriesRegions.FindRegionForAbbreviationAndCountry(latestcomp.Region, Model.PickupCountry);
                                Model.PickupProvState = region.IsNotNullOrWhiteSpace() ? region : latestcomp.Region;
                            }
                        }
                        else
                        {
                            Model.PickupProvState = latestcomp.Region;
                        }
                        // The latest address's zone is used here only when no zone was picked
                        // above.
                        if (Model.PickupZone.IsNullOrWhiteSpace()) Model.PickupZone = latestcomp.ZoneName;

                        Model.PickupName = latestcomp.ContactName;
                        Model.PickupPhone = latestcomp.Phone;

                        // The country change handler runs a second time, now after province, zone
                        // and contact fields have been filled.
                        Model.WhenPickupCountryChanges();

                        // If the province is still blank here, FindRegionForCountry's first item
                        // is assigned whether or not a match was found, so the field can stay
                        // empty.
                        if (Model.PickupProvState.IsNullOrWhiteSpace())
                        {
                            var regionMatch = CountriesRegions.FindRegionForCountry(latestcomp.Region, Model.PickupCountry);
                            string region = regionMatch.Item1;
                            Model.PickupProvState = region;

                            if (cd != null)
                            {
                                regionMatch = CountriesRegions.FindRegionForCountry(latestcomp.Region, Model.PickupCountry);
                                string region1 = regionMatch.Item1;
                                Model.PickupProvState = region1;
                            }
                        }
                        // Dispatcher.Invoke runs the combo box update on the control's UI thread
                        // and blocks until it completes.
                        this.Dispatcher.Invoke(() =>
                        {
                            this.cbPickupAddressProv.Text = this.Model.PickupProvState;
                        });
                    }
                    else
                    {
                        // Without a usable latest address, suite, street and city come from the
                        // company record, while barcode, country, region and postal code come from
                        // the detail's address.
                        Model.PickupSuite = cd.Company.Suite;
                        Model.PickupStreet = cd.Company.AddressLine1;
                        Model.PickupCity = cd.Company.City;
                        Model.PickupLocation = cd.Address.LocationBarcode;
                        Model.PickupAddressNotes = cd.Company.Notes;
                        Model.PickupCountry = CountriesRegions.GetCountryName(cd.Address.Country);

                        // Unlike the latest-address branch, any existing zone is overwritten with
                        // the company's zone here; the address zone is used below only if this
                        // comes back blank.
                        Model.PickupZone = cd.Company.ZoneName;
                        if (CountriesRegions.Countries.Contains(Model.PickupCountry))
                        {
                            var regionMatch = CountriesRegions.FindRegionForCountry(cd.Address.Region, Model.PickupCountry);
                            string region = regionMatch.Item1;
                            bool found = regionMatch.Item2;
                            if (found) Model.PickupProvState = region;
                            else
                            {
                                region = CountriesRegions.FindRegionForAbbreviationAndCountry(cd.Address.Region, Model.PickupCountry);
                                Model.PickupProvState = region.IsNotNullOrWhiteSpace() ? region : cd.Address.Region;
                            }
                        }
                        else
                        {
                            Model.PickupProvState = cd.Address.Region;
                        }
                        // The postal code is assigned after the province and is followed by its
                        // own change handler.
                        Model.PickupPostalZip = cd.Address.PostalCode;
                        Model.WhenPickupPostalZipChanges();

                        if (Model.PickupZone.IsNullOrWhiteSpace() && cd.Address.ZoneName.IsNotNullOrWhiteSpace()) Model.PickupZone = cd.Address.ZoneName;
                        Model.PickupName = cd.Company.UserName;
                        Model.PickupPhone = cd.Company.Phone;
                        this.Dispatcher.Invoke(() =>
                        {
                            this.cbPickupAddressProv.Text = this.Model.PickupProvState;
                        });
                    }
                }
                else
                {
                    // With no company detail, only the current country text is normalized and its
                    // handler runs; the other fields keep the autocomplete values set above.
                    Model.PickupCountry = CountriesRegions.GetCountryName(Model.PickupCountry);
                    Model.WhenPickupCountryChanges();

                    this.Dispatcher.Invoke(() =>
                    {
                        this.cbPickupAddressProv.Text = this.Model.PickupProvState;
                    });
                }
            }
            else
            {
                ((SearchesUpdateDeliveryLocation)trvm).found = true;
                // The delivery side follows the same steps as pickup, writing the Delivery
                // properties from the same sources.
                Model.DeliveryCompany = ((CompanyByAccountAndCompanyName)trvm.Tmp).CompanyName;
                Model.DeliverySuite = trvm.Tmp.Suite;
                Model.DeliveryStreet = trvm.Tmp.AddressLine1;
                Model.DeliveryCity = trvm.Tmp.City;
                Model.DeliveryLocation = ((CompanyByAccountAndCompanyName)trvm.Tmp).LocationBarcode;

                if (cd != null)
                {
                    Model.DeliveryCountry = CountriesRegions.GetCountryName(cd.Company.Country);
                    Model.WhenDeliveryCountryChanges();

                    // We want to load the most Valid company address
                    CompanyAddress latestcomp = await Model.GetLatestAddress(cd.Company.CompanyNumber);
                    // The same completeness test as on the pickup side decides between the latest
                    // address and the company detail.
                    if (latestcomp != null && latestcomp.CompanyName.IsNotNullOrWhiteSpace() && latestcomp.Region.IsNotNullOrWhiteSpace())
                    {
                        Model.DeliverySuite = latestcomp.Suite;
                        Model.DeliveryStreet = latestcomp.AddressLine1;
                        Model.DeliveryCity = latestcomp.City;
                        Model.DeliveryLocation = latestcomp.LocationBarcode;
                        Model.DeliveryPostalZip = latestcomp.PostalCode;
                        Model.DeliveryAddressNotes = cd.Company.Notes;
                        if (Model.DeliveryZone.IsNullOrWhiteSpace())
                        {
                            Model.DeliveryZone = latestcomp.ZoneName;
                            if (Model.DeliveryZone.IsNullOrWhiteSpace()) Model.DeliveryZone = cd.Address.ZoneName;
                        }
                        Model.DeliveryCountry = CountriesRegions.GetCountryName(latestcomp.Country);
                        Model.WhenDeliveryCountryChanges();
                        if (CountriesRegions.Countries.Contains(Model.DeliveryCountry))
                        {
                            var regionMatch = CountriesRegions.FindRegionForCountry(latestcomp.Region, Model.DeliveryCountry);
                            string region = regionMatch.Item1;
                            bool found = regionMatch.Item2;
                            if (found) Model.DeliveryProvState = region;
                            else
                            {
                                region = CountriesRegions.FindRegionForAbbreviationAndCountry(latestcomp.Region, Model.DeliveryCountry);
                                Model.DeliveryProvState = region.IsNotNullOrWhiteSpace() ? region : latestcomp.Region;
                            }
                        }
                        else
                        {
                            Model.DeliveryProvState = latestcomp.Region;
                        }
                        // As on the pickup side, the latest address's zone is used only when no
                        // zone was picked above.
                        if (Model.DeliveryZone.IsNullOrWhiteSpace()) Model.DeliveryZone = latestcomp.ZoneName;

                        Model.DeliveryName = latestcomp.ContactName;
                        Model.DeliveryPhone = latestcomp.Phone;

                        Model.WhenDeliveryCountryChanges();

                        if (Model.DeliveryProvState.IsNullOrWhiteSpace())
                        {
                            var regionMatch = CountriesRegions.FindRegionForCountry(latestcomp.Region, Model.DeliveryCountry);
                            string region = regionMatch.Item1;
                            Model.DeliveryProvState = region;

                            if (cd != null)
                            {
                                regionMatch = CountriesRegions.FindRegionForCountry(latestcomp.Region, Model.DeliveryCountry);
                                string region1 = regionMatch.Item1;
                                Model.DeliveryProvState = region1;
                            }
                        }
                        this.Dispatcher.Invoke(() =>
                        {
                            this.cbDeliveryAddressProv.Text = this.Model.DeliveryProvState;
                        });
                    }
                    else
                    {
                        // Here suite, street and city are taken from the detail's address, not
                        // from the company record as on the pickup side.
                        Model.DeliverySuite = cd.Address.Suite;
                        Model.DeliveryStreet = cd.Address.AddressLine1;
                        Model.DeliveryCity = cd.Address.City;
                        Model.DeliveryLocation = cd.Address.LocationBarcode;
                        Model.DeliveryAddressNotes = cd.Company.Notes;
                        Model.DeliveryCountry = CountriesRegions.GetCountryName(cd.Address.Country);
                        Model.DeliveryZone = cd.Company.ZoneName;
                        if (CountriesRegions.Countries.Contains(Model.DeliveryCountry))
                        {
                            var regionMatch = CountriesRegions.FindRegionForCountry(cd.Address.Region, Model.DeliveryCountry);
                            string region = regionMatch.Item1;
                            bool found = regionMatch.Item2;
                            if (found) Model.DeliveryProvState = region;
                            else
                            {
                                region = CountriesRegions.FindRegionForAbbreviationAndCountry(cd.Address.Region, Model.DeliveryCountry);
                                Model.DeliveryProvState = region.IsNotNullOrWhiteSpace() ? region : cd.Address.Region;
                            }
                        }
                        else
                        {
                            Model.DeliveryProvState = cd.Address.Region;
                        }
                        Model.DeliveryPostalZip = cd.Address.PostalCode;
                        Model.WhenDeliveryPostalZipChanges();

                        if (Model.DeliveryZone.IsNullOrWhiteSpace() && cd.Address.ZoneName.IsNotNullOrWhiteSpace()) Model.DeliveryZone = cd.Address.ZoneName;
                        Model.DeliveryName = cd.Company.UserName;
                        Model.DeliveryPhone = cd.Company.Phone;
                        // In this branch the country handler runs once more after the contact
                        // fields are set.
                        Model.WhenDeliveryCountryChanges();
                        // The province or state is set again from FindRegionForCountry only when
                        // a match is found; otherwise the abbreviation or raw-region result set
                        // above is kept.
                        var regionMatch1 = CountriesRegions.FindRegionForCountry(cd.Address.Region, Model.DeliveryCountry);
                        string region1 = regionMatch1.Item1;
                        if (regionMatch1.Item2) Model.DeliveryProvState = region1;

                        var regionMatch2 = CountriesRegions.FindRegionForCountry(cd.Address.Region, Model.DeliveryCountry);
                        string region2 = regionMatch2.Item1;
                        if (regionMatch2.Item2) Model.DeliveryProvState = region2;

                        this.Dispatcher.Invoke(() =>
                        {
                            this.cbDeliveryAddressProv.Text = this.Model.DeliveryProvState;
                        });
                    }
                }
                else
                {
                    // No company detail was found, so only the delivery country is normalized
                    // before the combo box refresh.
                    Model.DeliveryCountry = CountriesRegions.GetCountryName(Model.DeliveryCountry);
                    Model.WhenDeliveryCountryChanges();

                    this.Dispatcher.Invoke(() =>
                    {
                        this.cbDeliveryAddressProv.Text = this.Model.DeliveryProvState;
                    });
                }
            }
        }
    }
}
