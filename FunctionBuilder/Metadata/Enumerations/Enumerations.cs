/*
 * Two enumerations of service names; their members carry no explicit numbers, so each counts from
 * zero in the order written and reordering changes the numbers.
 */
namespace Talrotro.FunctionBuilder.Metadata.Enumerations
{
    public enum SetProviderServices { CalendarCodes, CurrencyCodes, RealtimeFields, FieldsLookupBchain, FieldsLookupBql, BqlFieldOverridesLookup, CurrencyCorporateBonds, SecuritiesLookup, FieldsLookup, SWPMFieldsLookup, FieldOverridesLookup, UdFieldsLookup, BrokerCode, ScreenerLookup, ScreenerCriteriaLookup, FxapSourceMarketInfo, FxapMarketTypeMarketInfo, FxTkSourceLookup, FxTkMarketTypeLookup, ViaFields, LpGroupName }

    public enum DynamicParameterServicesEnum { FieldsLookup, FieldsAndAppendFieldLookup, PreferencesLookup, ImpliedValuesLookup, ImpliedValuesAndAppendLookup, ImpliedDatesLookup }
}
