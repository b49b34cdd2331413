/*
 * Publishes a user action on the aggregator's UserActionEvent. Each subscriber receives it, such
 * as FunctionBuilderViewModel, which passes Excel cell picks on to its view.
 */
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.UserInput;

namespace Talrotro.FunctionBuilder.UI.Helpers
{
    public static class UserActionSender
    {
        public static void SendUserAction(IEventAggregator eventAggregator, UserActionData userActionData)
        {
            eventAggregator.GetEvent<UserActionEvent>().Publish(userActionData);
        }
    }
}
