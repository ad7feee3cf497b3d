/*
 * Decides from the typed text whether the user entered an email address or a server. An email
 * leads to host-group discovery by its domain; anything else is validated as a server string.
 * EmailOrServer is bound through PropertyChanged, and any failure reaches the caller only as a
 * null response.
 */
using AgentEnrollment.Processor;
using AgentEnrollment.WebApi;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Threading;
using TunnelUI.Model;
using TunnelUI.Pages;
using VPNCommon;

namespace TunnelUI.ViewModel
{
    public class EmailEnrollmentPageViewModel : INotifyPropertyChanged, IEnrollmentHandler
    {
        #region Private Members

        private static readonly Log4Net Log = Log4Net.GetLogger();
        /// <summary>
        /// Backing field for EmailOrServer; it stays null until the setter runs, and ProcessRequest
        /// reads it through the property.
        /// </summary>
        private string emailorServer;
        private string errorText;

        #endregion Private Members

        #region Public Members
        public EmailEnrollmentPageViewModel(EmailEnrollmentPage view)
        {
            EmailEnrollmentView = view;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets or sets The email enrollment page.</summary>
        public EmailEnrollmentPage EmailEnrollmentView
        {
            get; set;
        }

        /// <summary>Gets or sets The email address to enroll with.</summary>
        public string EmailOrServer
        {
            get
            {
                return emailorServer;
            }

            set
            {
                emailorServer = value;
                // The setter raises PropertyChanged even when the new value equals the old one.
                this.NotifyPropertyChanged("EmailOrServer");
            }
        }

        /// <summary>
        /// Gets or sets ErrorText
        /// </summary>
        public string ErrorText
        {
            get
            {
                return errorText;
            }
            set
            {
                errorText = value;
                this.NotifyPropertyChanged("ErrorText");
            }
        }


        /// <summary>
        /// Process server URL or email address to discover the URL and record it
        /// </summary>
        /// <returns>The discovery or validation response</returns>
        public async Task<WebHandlerResponse> ProcessRequest()
        {
            WebHandlerResponse response = null;
            try
            {
                // Matches one local part, a single @, and a domain ending in a dot plus 2 to 4
                // letters; neither side allows @, so the Split below always yields exactly two
                // parts. A null EmailOrServer makes IsMatch throw, which the catch turns into a
                // null result.
                if (Regex.IsMatch(EmailOrServer, @"^[a-zA-Z0-9._%-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,4}$"))
                {
                    response = await EnrollmentProcessor.DiscoveryHostGroupAsync(EmailOrServer.Split('@')[1]);

                }
                else
                {
                    var serverUrl = string.Empty;
                    int index = EmailOrServer.IndexOf("https://");
                    if ( index > -1)
                    {
                        //remove https:// string
                        serverUrl = EmailOrServer.Substring(index + 8);
                    }
                    else
                    {
                        serverUrl = EmailOrServer;
                    }
                    
                   
                    response = await EnrollmentProcessor.ValidateServer(serverUrl);
                }
            }
            catch (Exception e)
            {
                // Any exception leaves response null, so callers must check for null before
                // reading it.
                Log.LogException(e, "Unable to resolve server");
            }
            return response;
        }

        #endregion Public Members

        /// <summary> The notify property changed. </summary> <param name="info"> The info. </param>
        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }

}
