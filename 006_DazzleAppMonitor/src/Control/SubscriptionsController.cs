using System;
using Dazzle.AppMonitor.WpfUi.Windows;
using Dazzle.DeliveryServicesClient;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// Subscribes and unsubscribes resources on the background job list: with the store, and
    /// locally (the installed shortcuts and registration). IsSelected and NeedsUninstall mark a
    /// resource while its change is pending.
    /// </summary>
    public static class SubscriptionsController
    {
        private static IWritableGlobalState _state;
        private static IBackgroundJobList _jobList;
        private static WorkflowProcessor _workflowProcessor;

        public static void Populate(IWritableGlobalState state, IDispatcher dispatcher, IPackageDownloader packageDownloader,
            IBackgroundJobList jobList, WorkflowProcessor workflowProcessor)
        {
            _state = state;
            _jobList = jobList;
            _workflowProcessor = workflowProcessor;
        }

        /// <summary>
        /// Subscribes with the store (with its workflow data, if it asks for any), installs, then
        /// runs onComplete.
        /// </summary>
        public static void Subscribe(IResource resource, Action onComplete)
        {
            resource.SetFlag(SubscriptionState.IsSelected);
            _jobList.AddToHighPriorityQueue("Subscribe " + resource.FriendlyName, () =>
            {
                try
                {
                    resource.Subscribe(_workflowProcessor.GetWorkflowData(resource), true);
                    if (resource.State.IsLogicallySubscribed())
                    {
                        resource.Install(true, true);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Controller.Error(e, "Subscribe {0} failed", resource);
                }
                finally
                {
                    resource.ClearFlag(SubscriptionState.IsSelected);
                }
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Unsubscribes with the store, when the resource has one, then removes the local footprint.
        /// </summary>
        public static void Unsubscribe(IResource resource)
        {
            resource.SetFlag(SubscriptionState.NeedsUninstall);
            _jobList.AddToHighPriorityQueue("Unsubscribe " + resource.FriendlyName, () =>
            {
                try
                {
                    if (resource.Provider != null)
                    {
                        resource.Unsubscribe(true);
                    }
                    UnsubscribeLocally(resource);
                }
                catch (Exception e)
                {
                    Tracer.Controller.Error(e, "Unsubscribe {0} failed", resource);
                }
                finally
                {
                    resource.ClearFlag(SubscriptionState.NeedsUninstall);
                }
            });
        }

        /// <summary>
        /// Installs a resource the store already has subscribed, without asking the store, and marks it subscribed here.
        /// </summary>
        public static void SubscribeLocallyInBackground(IResource resource)
        {
            _jobList.AddToLowPriorityQueueOrReorder("Subscribe locally " + resource.RID, () =>
            {
                resource.SetFlag(SubscriptionState.Subscribed);
                resource.MarkRequestedSubscriptionWithPlugin();
                resource.Install(true, false);
            });
        }

        /// <summary>
        /// Removes the resource's local footprint and marks it not subscribed here.
        /// </summary>
        public static void UnsubscribeLocally(IResource resource)
        {
            if (resource.LocalRegistryKey != null)
            {
                Dazzle.Install.Uninstaller.UnInstall(new[] { resource.LocalRegistryKey });
                resource.LocalRegistryKey = null;
            }
            ResourceSubscriptionStateUtils.MarkNotSubscribed(resource);
        }

        public static void UnsubscribeLocallyInBackground(IResource resource)
        {
            _jobList.AddToLowPriorityQueueOrReorder("Unsubscribe locally " + resource.RID, () => UnsubscribeLocally(resource));
        }
    }

    /// <summary>
    /// Gives the store the data its subscription workflow asks for, through the user interface.
    /// </summary>
    public class WorkflowProcessor
    {
        /// <summary>
        /// The subscription property that carries the user's answer to the store.
        /// </summary>
        public const string AnswerKey = "dazzle:reason";

        private readonly WorkflowUserInterface userInterface;

        public WorkflowProcessor(WorkflowUserInterface userInterface)
        {
            this.userInterface = userInterface;
        }

        /// <summary>
        /// A resource whose subscription asks (an interactive workflow) gets the user's answer;
        /// one that does not ask, or whose question the user cancels, gets none.
        /// </summary>
        public ISubscriptionData GetWorkflowData(IResource resource)
        {
            if ((resource as IDeliveryServicesResource)?.WorkflowTypes != WorkflowTypes.Interactive)
            {
                return null;
            }
            string answer = userInterface.Ask(resource);
            if (answer == null)
            {
                return null;
            }
            var data = new SubscriptionData();
            data.SetList(AnswerKey, new[] { answer });
            return data;
        }
    }

    public class WorkflowUserInterface
    {
        private readonly IWritableGlobalState state;

        public WorkflowUserInterface(IWritableGlobalState state)
        {
            this.state = state;
        }

        /// <summary>
        /// Asks the resource's subscription question in the Request window, on the UI thread:
        /// the answer, or null when the user cancels.
        /// </summary>
        public virtual string Ask(IResource resource)
        {
            string answer = null;
            state.Dispatcher.Invoke(() =>
            {
                var request = new Request { QuestionText = string.Format(AMResource.SubscriptionRequestQuestion, resource.FriendlyName) };
                if (request.ShowDialog() == true)
                {
                    answer = request.AnswerText ?? "";
                }
            });
            return answer;
        }
    }
}
