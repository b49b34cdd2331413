/*
 * Declares a class implementing Markout's external tag resolver interface, adding no members.
 */
using Markout.Input.Interfaces;

namespace Talrotro.FunctionBuilder.UI.MarkoutTagResolvers
{
    public class CommodityTickerMarkoutTagResolver : IExternalTagResolver { }
}
