/*
 * Constructing the locator sets up the program. It makes SimpleIoc the service locator, registers
 * the parts, creates the log folder, opens the IPC dial endpoint and subscribes to softphone
 * requests. The properties resolve from SimpleIoc.Default on each read. For a type registered
 * without a key this returns the same cached instance, so every caller shares one GlobalProperty
 * and one GlobalPhoneControl.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Communicator;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Helpers.CyrptoService;
using Models;
using Models.Interfaces;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels
{
    /// <summary>
    /// The start of the program: registers its parts in SimpleIoc, creates those that listen from
    /// the start and opens the dial entry point for other programs.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Other programs dial through ipc://Communicator/Communicator.
        /// </summary>
        public const string RemotingPortName = "Communicator";
        public const string RemotingObjectName = "Communicator";

        public ViewModelLocator()
        {
            // Code that resolves through CommonServiceLocator gets the same instances as
            // SimpleIoc.Default.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<IUserSettings, UserSettings>();
            SimpleIoc.Default.Register<ICryptoService, CryptoService>();
            SimpleIoc.Default.Register<HttpCommunicator>();
            SimpleIoc.Default.Register<GlobalProperty>();
            // The interface resolves through the property, so IGlobalProperty and GlobalProperty
            // give the same instance; the same holds for IGlobalPhoneControl.
            SimpleIoc.Default.Register<IGlobalProperty>(() => GlobalProperty);
            // With true, the instance is created at once instead of on first request.
            SimpleIoc.Default.Register<GlobalPhoneControl>(true);
            SimpleIoc.Default.Register<IGlobalPhoneControl>(() => GlobalPhoneControl);
            SimpleIoc.Default.Register<FunctionsViewModel>(true);
            SimpleIoc.Default.Register<AboutWindowViewModel>();

            // The log folder is under the program's own directory, not the working directory.
            // CreateDirectory does nothing when the folder already exists.
            Logger.LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            Directory.CreateDirectory(Logger.LogPath);

            // This runs after the log path is set, since a failure here is handed to Logger.
            RegisterForOtherPrograms();
            Messenger.Default.Register<LoadSoftphoneAsyncMessage>(this, OnLoadSoftphoneAsyncMessageReceived);
        }

        public GlobalProperty GlobalProperty => SimpleIoc.Default.GetInstance<GlobalProperty>();
        public GlobalPhoneControl GlobalPhoneControl => SimpleIoc.Default.GetInstance<GlobalPhoneControl>();
        public FunctionsViewModel FunctionsViewModel => SimpleIoc.Default.GetInstance<FunctionsViewModel>();
        public AboutWindowViewModel AboutWindowViewModel => SimpleIoc.Default.GetInstance<AboutWindowViewModel>();

        /// <summary>
        /// Hands the softphone of the extension back to the command center that asked for it.
        /// </summary>
        private void OnLoadSoftphoneAsyncMessageReceived(LoadSoftphoneAsyncMessage message)
        {
            // Messenger.Default.Send delivers synchronously, so the sender can read
            // SoftphoneViewModel as soon as Send returns. Registration keeps running in the
            // background, so IsRegistered may still be false then.
            var account = GlobalProperty.CurrentContext.CommunicatorHandler.GetSoftphoneData(message.Extension);
            message.SoftphoneViewModel = new SoftphoneViewModel(account);
        }

        private static void RegisterForOtherPrograms()
        {
            try
            {
                ChannelServices.RegisterChannel(new IpcChannel(RemotingPortName), false);
                // In Singleton mode one callCommunicatorImpl instance serves every calling
                // program.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(callCommunicatorImpl), RemotingObjectName, WellKnownObjectMode.Singleton);
            }
            catch (Exception ex)
            {
                // Another instance of the program holds the port.
                Logger.LogError(ex, "RegisterForOtherPrograms");
            }
        }
    }
}
