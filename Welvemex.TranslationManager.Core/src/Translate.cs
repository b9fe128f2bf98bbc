/*
 * Holds the add-on's fixed names, used as shared keys across it: tree aliases, section and
 * property aliases, database table names, back-office view paths, content app settings and
 * permission letters. Plain string and int constants are compile-time values. The static fields in
 * Views and App are set once, when each nested class is first used.
 */
using Umbraco.Web;

namespace Welvemex.TranslationManager.Core
{
    internal class Translate
    {

        internal const string ProductName = "TranslationManager";
        internal const string ProductVersion = "8.2.0";

        /// <summary>
        /// Page size for listings that are split into pages.
        /// </summary>
        internal const int PageSize = 10;

        internal const string PluginFolder = "TranslationManager";


        /// <summary>
        /// Tree aliases. SettingGroup and TranslateGroup hold the same string, so either name
        /// refers to one group alias.
        /// </summary>
        internal class Trees
        {
            // used by the CS files ...
            internal const string SettingGroup = "translationGroup";
            internal const string Settings = "tmSettings";
            internal const string SettingSets = "tmSets";
            internal const string SettingProviders = "tmProviders";

            internal const string TranslateGroup = "translationGroup";

            /// <summary>
            /// Sets the status for translatino
            /// </summary>
            internal const string Pending = "pending";
            /// <summary>
            /// Pending, Submitted, Received and Archive are the alias strings for these tree nodes.
            /// </summary>
            internal const string Submitted = "submitted";
            internal const string Received = "received";
            internal const string Archive = "archive";

            // used to form the history tree
            internal const string Job = "jobs";
            internal const string Item = "items";
        }

        internal class Sections
        {
            internal const string Translate = "translation";
        }

        internal class Properties
        {
            internal const string NodePropertyGroup = "nodeProps";
            internal const string NodeName = "nodeName";
        }


        internal class Tables
        {
            /// <summary>
            /// Table names that the add-on's own tables are created under and queried by.
            /// </summary>
            internal const string NodeTable = "Translate_Nodes";
            internal const string PropertyTable = "Translate_Properties";
            internal const string SetTable = "Translate_Sets";
            internal const string JobTable = "Translate_Jobs";
            internal const string JobNodeTable = "Translate_Job_Nodes";
            internal const string SetNotificationTable = "Translate_Sets_Notifications";
            internal const string AuditTable = "Translate_Audit";
        }

        internal class Views
        {
            /// <summary>
            /// Resolved through UriUtility.ToAbsolute, so the path includes any application virtual
            /// path. Every later path in Views and App.View is built on it. Static fields
            /// initialise in the order they are written, so this field must stay above the fields
            /// that use it.
            /// </summary>
            internal static string AppPluginBase = Umbraco.Web.UriUtility.ToAbsolute("/App_Plugins/TranslationManager/");
            internal static string BackOffice = AppPluginBase + "backoffice/";
            internal static string Dialogs = BackOffice + "dialogs/";
            internal static string SendToTranslate = Dialogs + "sendToTranslate.html";
            internal static string CloneToSite = Dialogs + "clone.html";
            internal static string GetTranslations = Dialogs + "getTranslations.html";
            internal static string TranslateHistory = Dialogs + "translateHistory.html";
            internal static string TargetStatus = Dialogs + "targetStatus.html";

            internal static string SitePicker = AppPluginBase + "SitePicker/picker.html";
        }

        /// <summary>
        /// Settings for the content app that TranslationComposer adds to the back office.
        /// </summary>
        internal class App
        {
            internal static string Icon = "icon-globe";
            internal static string Alias = "tmContent";
            internal static string Name = "Translations";
            internal static string View = Views.AppPluginBase + "App/contentApp.html";
        }

        internal class Permissions
        {
            /// <summary>
            /// Single-character permission codes. Each must stay one distinct character, so they do
            /// not clash with other permission letters.
            /// </summary>
            internal static string Manage = "Ť";
            internal static string Send = "5";
        }

    }
}
