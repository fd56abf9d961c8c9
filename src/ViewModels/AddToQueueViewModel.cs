/*
 * Backs a dialog that adds a member to a call queue, either a typed number (AddNumberToQueue) or
 * an existing phone item (AddPhoneToQueue). Services come from the service locator. One
 * constructor starts from a chosen queue and the other from a phone item, leaving the other value
 * to be set later. Both add paths look for an existing member with the same name, ask before
 * overwriting it, and remove the old member only after every confirmation. They then add through
 * the phone control, by position for linear or round-robin queues or by priority otherwise, and
 * finally invoke the close action. Exceptions in either path are logged and swallowed, and the
 * dialog is not closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Communicator.Services.Contracts;
using GalaSoft.MvvmLight;
using Helpers;
using Models;
using ViewModels.Globals;
using ViewModels.Handlers;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows;
using System.Linq.Expressions;
using Models.Tree.Abstract;
using System.Text;
using CommonServiceLocator;

namespace ViewModels
{
    public class AddToQueueViewModel : ViewModelBase
    {
        private IGlobalProperty _globalProperty;
         private IGlobalPhoneControl _globalPhoneControl;

        private QueueElement _queueElement;
        private string _extension;
        /// <summary>
        /// Starts at 0; the setter keeps the value within 0 to 99.
        /// </summary>
        private int _addToQueuePriority = 0;
        /// <summary>
        /// Starts at 1; the setter applies no range check.
        /// </summary>
        private int _position = 1;
        private bool _usePostion;

        private RelayCommand _addNumberQueueOKCommand;
        private RelayCommand _addToQueueOKCommand;

        /// <summary>
        /// Used when the queue is already known. PhoneItem stays null here, so AddPhoneToQueue on
        /// this instance would fail inside its try block and only be logged.
        /// </summary>
        public AddToQueueViewModel(QueueElement queueElement)
        {
            _globalProperty = ServiceLocator.Current.GetInstance<IGlobalProperty>();
            _globalPhoneControl = ServiceLocator.Current.GetInstance<IGlobalPhoneControl>();

            QueueElement = queueElement;
        }

        /// <summary>
        /// Used when the phone item is known and the queue is chosen later, for example from
        /// AllQueues. AddPhoneToQueue shows "Select a queue" while QueueElement is null.
        /// </summary>
        public AddToQueueViewModel(IPhoneItem phoneItem)
        {
            _globalProperty = ServiceLocator.Current.GetInstance<IGlobalProperty>();
            _globalPhoneControl = ServiceLocator.Current.GetInstance<IGlobalPhoneControl>();

            PhoneItem = phoneItem;
        }

        public string Extension
        {
            get
            {
                return _extension;
            }
            set
            {
                if (_extension != value)
                {
                    _extension = value;
                    RaisePropertyChanged(() => Extension);
                }
            }
        }

        public int AddToQueuePriority
        {
            get
            {
                return _addToQueuePriority;
            }
            set
            {
                // An out-of-range value throws before the change check, so the stored priority
                // stays unchanged; for example, 100 is rejected and the old value is kept.
                if (value < 0 || value > 99)
                {
                    throw new ArgumentOutOfRangeException("Priority should be between 0 and 99");
                }
                if (_addToQueuePriority != value)
                {
                    _addToQueuePriority = value;
                    RaisePropertyChanged(() => AddToQueuePriority);
                }
            }
        }

        public QueueElement QueueElement
        {
            get
            {
                return _queueElement;
            }
            set
            {
                if (_queueElement != value)
                {
                    _queueElement = value;
                    RaisePropertyChanged(() => QueueElement);
                    // These two properties are derived from the queue, so their change is
                    // announced along with it.
                    RaisePropertyChanged(() => IsLinearOrRoundRobinQueue);
                    RaisePropertyChanged(() => MaxQueueMembers);
                }
            }
        }

        public int MaxQueueMembers
        {
            get
            {
                if (QueueElement != null)
                {
                    // One more than the current member count; for example, a group with 4 members
                    // gives 5. With no queue the value is 1.
                    return QueueElement.QueueAgentsGroup.Members.Count() + 1;
                }
                return 1;
            }
        }

        public IPhoneItem PhoneItem { get; set; }

        public IEnumerable<QueueElement> AllQueues
        {
            get
            {
                // Hides queues flagged IsNoShow and sorts the rest by name. Every read queries the
                // data context again and builds a new list.
                return _globalProperty.CurrentContext.DataContext.QueueElements.Where(q => !q.IsNoShow).OrderBy(q => q.Name).ToList();
            }
        }

        public bool IsLinearOrRoundRobinQueue
        {
            get
            {
                if (QueueElement == null)
                    return false;
                return QueueElement.Strategy == QueueStrategy.Linear ||
                        QueueElement.Strategy == QueueStrategy.RoundRobin;
            }
        }

        public int Position
        {
            get
            {
                return _position;
            }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    RaisePropertyChanged(() => Position);
                }
            }
        }

        public bool UsePosition
        {
            get
            {
                return _usePostion;
            }
            set
            {
                if (_usePostion != value)
                {
                    _usePostion = value;
                    RaisePropertyChanged(() => UsePosition);
                }
            }
        }

        public RelayCommand AddNumberQueueOkCommand
        {
            get
            {
                if (_addNumberQueueOKCommand == null)
                {
                    _addNumberQueueOKCommand = new RelayCommand(async () =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => AddNumberQueueOkCommand, _addNumberQueueOKCommand, () => AddNumberToQueue());
                    },
                        () => RelayCommandHelper.GetCanExecuteBool(() => AddNumberQueueOkCommand)
                    );
                }
                return _addNumberQueueOKCommand;
            }
        }
        public RelayCommand AddToQueueOkCommand
        {
            get
            {
                if (_addToQueueOKCommand == null)
                {
                    _addToQueueOKCommand = new RelayCommand(async () =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => AddToQueueOkCommand, _addToQueueOKCommand, () => AddPhoneToQueue());
                    },
                        () => RelayCommandHelper.GetCanExecuteBool(() => AddToQueueOkCommand)
                    );
                }
                return _addToQueueOKCommand;
            }
        }

        public Action CloseAddToQueueAction { get; set; }

        public void AddNumberToQueue()
        {
            try
            {
                // The number is copied into a local so that the mobile substitution below does not
                // change the bound Extension value.
                string addNumberToQueue = Extension;

                if (string.IsNullOrEmpty(addNumberToQueue))
                {
                    MessageHandler.ShowExplamationMessage("Exclamation", "You have to enter a number");
                    return;
                }

                // This restriction applies only when the user lacks the AddAnyNumberToQueue
                // function and a contact is selected. The number must then equal one of that
                // contact's extensions or the mobile number of one of its mobile phones. With no
                // contact selected, any valid number passes.
                if (!_globalProperty.HaveAccess(Functions.AddAnyNumberToQueue) && _globalProperty.SelectedContact != null && !_globalProperty.SelectedContact.Phones.Where(x => x.Extension.Equals(addNumberToQueue)).Any() && !_globalProperty.SelectedContact.Phones.Where(x => x.IsMobile).Where(x => x.Mobile.Equals(addNumberToQueue)).Any())
                {
                    MessageHandler.ShowExplamationMessage("Exclamation", "You can only add your own number");
                    return;                    
                }

                if (!_globalPhoneControl.IsNumberValid(addNumberToQueue))
                {
                    MessageHandler.ShowExplamationMessage("Exclamation", "Not a valid numnber");
                    return;
                }

                // A number shorter than 8 characters is treated as a possible extension. If a
                // mobile phone item has that extension, its mobile number is added instead; for
                // example, "1234" on a mobile item becomes that item's Mobile. Without a match,
                // the typed number is kept.
                if (addNumberToQueue.Length < 8)
                {
                    IPhoneItem phoneItem = _globalProperty.CurrentContext.DataContext.PhoneItems.Where(p => p.IsMobile && addNumberToQueue == p.Extension).FirstOrDefault();
                    if (phoneItem != null)
                    {
                        addNumberToQueue = phoneItem.Mobile;
                    }
                }

                bool overwriteMember = false;
                // Searches the first agents group among the queue's members. If Members is empty,
                // First throws; if it holds anything other than a group, Cast throws. Either
                // exception ends in the catch below.
                QueueAgent oldQueueAgent = QueueElement.Members.Cast<QueueAgentsGroup>().First().AllMembers.ToList().Cast<QueueAgent>().FirstOrDefault(q => q.Name == addNumberToQueue);
                if (oldQueueAgent != null)
                {
                    // Declining leaves the queue untouched. Accepting only records the choice, and
                    // the removal is deferred until the remaining checks pass.
                    var responseMessage = MessageHandler.ShowDialogMessage("Warning", "The number is already a member of the selected queue. Do you want to overwrite the member?", ViewModel.Messenger.ButtonsEnum.YesNo, ViewModel.Messenger.ImageEnum.Warning);

                    if (!responseMessage)
                    {
                        return;
                    }
                    overwriteMember = true;
                }

                // A second confirmation is asked when the number equals the name of a queue.
                // Because removal happens later, declining here keeps the old member even if the
                // overwrite was already accepted.
                if (_globalProperty.CurrentContext.DataContext.QueueElements.Any(q => q.Name == addNumberToQueue))
                {
                    var builder = new StringBuilder();
                    builder.Append(addNumberToQueue).AppendLine(StaticTranslations.Instance.Translate(" is a queue."));                    
                    builder.AppendLine(StaticTranslations.Instance.Translate("Are you sure, that you want to add a queue as a member of another queue?"));
                    var responseMessage = MessageHandler.ShowDialogMessage("Warning", builder.ToString(), ViewModel.Messenger.ButtonsEnum.YesNo, ViewModel.Messenger.ImageEnum.Warning);

                    if (!responseMessage)
                    {
                        return;
                    }
                }


                string queueName = QueueElement.Name;
                var priority = AddToQueuePriority;
                if (overwriteMember)
                {
                    // The old member is removed only after both confirmations and just before the
                    // new one is added.
                    _globalPhoneControl.RemoveMemberFromQueue(oldQueueAgent);
                }

                // Position is used only when the queue is linear or round-robin and UsePosition is
                // set. Otherwise the priority applies, even on those queue types.
                if (IsLinearOrRoundRobinQueue && UsePosition)
                {
                    _globalPhoneControl.AddMemberToLinearQueue(queueName, addNumberToQueue, Position);
                }
                else
                {
                    _globalPhoneControl.AddMemberToQueue(queueName, addNumberToQueue, priority);
                }

                // The dialog closes only after a successful add; early returns and exceptions
                // leave it open.
                if (CloseAddToQueueAction != null)
                {
                    CloseAddToQueueAction();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, and the user gets no message from this
                // path.
                Logger.LogError(ex, "AddNumberToQueue()");
            }
        }

        public void AddPhoneToQueue()
        {
            try
            {
                if (QueueElement == null)
                {
                    MessageHandler.ShowExplamationMessage("Exclamation", "Select a queue");
                    return;
                }

                QueueElement queueElement = QueueElement;
                string phoneNumber = string.Empty;
                // A mobile phone item joins by its mobile number; any other item joins by its
                // extension.
                if (PhoneItem.IsMobile)
                {
                    phoneNumber = PhoneItem.Mobile;
                }
                else
                {
                    phoneNumber = PhoneItem.Extension;
                }

                bool overwriteMember = false;
                // The duplicate check compares member names with the number the phone item joins
                // with: the mobile number of a mobile phone item, the extension of any other.
                QueueAgent oldQueueAgent = queueElement.QueueAgentsGroup.AllMembers.Cast<QueueAgent>().FirstOrDefault(m => m.Name == phoneNumber);
                if (oldQueueAgent != null)
                {
                    var responseMessage = MessageHandler.ShowDialogMessage("Warning", "The number is already a member of the selected queue. Do you want to overwrite the member?", ViewModel.Messenger.ButtonsEnum.YesNo, ViewModel.Messenger.ImageEnum.Warning);

                    if (!responseMessage)
                    {
                        return;
                    }
                    overwriteMember = true;
                }

                string queueName = queueElement.Name;

                // This makes the same choice between mobile and extension as phoneNumber above, so
                // the added member matches the name the duplicate check used.
                string memberAddress = PhoneItem.Extension;
                if (PhoneItem.IsMobile)
                {
                    memberAddress = PhoneItem.Mobile;
                }

                var priority = AddToQueuePriority;
                if (overwriteMember)
                {
                    _globalPhoneControl.RemoveMemberFromQueue(oldQueueAgent);
                }

                // Unlike AddNumberToQueue, linear and round-robin queues always get Position here,
                // whatever UsePosition says.
                if (IsLinearOrRoundRobinQueue)
                {
                    _globalPhoneControl.AddMemberToLinearQueue(queueName, memberAddress, Position);
                }
                else
                {
                    _globalPhoneControl.AddMemberToQueue(queueName, memberAddress, priority);
                }

                if (CloseAddToQueueAction != null)
                {
                    CloseAddToQueueAction();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and the dialog stays open.
                Logger.LogError(ex, "AddPhoneToQueue()");
            }
        }
    }
}
