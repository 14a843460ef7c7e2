using System;
using System.Collections;

namespace RALTERIX.DNN.Modules.Download
{
	/// <summary>
	/// Typed view of one module instance's settings Hashtable. The constructor reads every key,
	/// falling back to a default when the key is missing or unparsable, and saveSettings writes
	/// every field back.
	/// </summary>
	public class DownloadSetting
	{
		/// <summary>
		/// This is appended to the portal's HomeDirectory to form the default download folder, so
		/// it ends with a slash.
		/// </summary>
		public const string DOWNLOAD_FOLDER = "DNNPortal-Download/";


		/// <summary>
		/// These are the keys of the module settings. Renaming one orphans the values already
		/// stored under the old key, and those fields then revert to their defaults.
		/// </summary>
		public const string DS_PAGE_SIZE = "pagesize";
		public const string DS_RSS = "rss";
		public const string DS_SHOW_TITLE = "showtitle";

		public const string DS_DEFAULT_SORT_ORDER = "defaultsortorder";
		public const string DS_DESCRIPTION = "description";
		public const string DS_TEMPLATE = "template";
		public const string DS_RATINGS_IMAGES = "ratingsimages";
		public const string DS_RATING_ROLES = "ratingroles";
		public const string DS_COMMENT_ROLES = "commentroles";
		public const string DS_UPLOAD_ROLES = "uploadroles";
		public const string DS_UNMODERATED_UPLOAD_ROLES = "unmoderateduploadroles";
		public const string DS_DOWNLOAD_ROLES = "downloadroles";
		public const string DS_MODERATOR_ROLES = "moderatorroles";

		public const string DS_RATING_NOTIFICATION = "ratingnotification";
		public const string DS_COMMENT_NOTIFICATION = "commentnotification";
		public const string DS_UPLOAD_NOTIFICATION = "uploadnotification";
		public const string DS_UNMODERATED_UPLOAD_NOTIFICATION = "unmoderateduploadnotification";

		public const string DS_DOWNLOAD_FOLDER = "downloadfolder";
		public const string DS_RATING_NOTIFICATION_EMAIL = "ratingnotificationemail";
		public const string DS_COMMENT_NOTIFICATION_EMAIL = "commentnotificationemail";
		public const string DS_UPLOAD_NOTIFICATION_EMAIL = "uploadnotificationemail";
		public const string DS_UNMODERATED_UPLOAD_NOTIFICATION_EMAIL = "unmoderateduploadnotificationemail";
		public const string DS_AUTO_PREVIEW = "autopreview";
    	public const string DS_DEFAULT_LOG = "defaultlog";
		public const string DS_MAX_UPLOAD_SIZE = "maxuploadsize";
		

		/// <summary>
		/// This is the caller's Hashtable itself, not a copy. setSetting adds missing keys to it
		/// directly.
		/// </summary>
		private System.Collections.Hashtable Settings;
		
		private int moduleId;

        ///<summary>The maximum size for file to upload</summary>
		private int maxUploadSize;
		///<summary>If support RSS</summary>
		private bool rss;
		///<summary>If show title</summary>
		private bool showTitle;
		///<summary>Inform when any rating has been added</summary>
		private bool ratingNotification;
        ///<summary>Inform when any comments has been added</summary>
		private bool commentNotification;
		///<summary>Inform when any new file has been uploaded</summary>
		private bool uploadNotification;
		///<summary>Inform when any unmoderated file has been uploaded</summary>
		private bool unmoderatedUploadNotification;
		///<summary>Preview_AutoPreview</summary>
		private bool autoPreview;
		///<summary>Log/Default</summary>
		private bool defaultLog;

		///<summary>Default download page size</summary>
		private string pageSize;
		///<summary>Default sort order, valid value: UpdatedDate,CreatedDate,Title,Hits,Rating,Price</summary>
		private string sortOrder;
		///<summary>Description is planing to show it at thr beginning of the page</summary>
		private string description;
		///<summary>The template used by this module instance</summary>
		private string template;
		///<summary>Which image set will used to show rating</summary>
		private string ratingsimages;
		///<summary>Roles can vote for the files</summary>
		private string ratingroles;
        ///<summary>Roles can comment for the files</summary>
		private string commentroles;
		///<summary>Roles can upload files</summary>
		private string uploadroles;
		///<summary>Roles can upload files with a different name/path than the original file </summary>
		private string unmoderatedUploadroles;
		///<summary>Roles can download files</summary>
		private string downloadroles;
		///<summary>Roles can do modification on file list</summary>
		private string moderatorroles;

		///<summary>The base folder that this download module is holding files</summary>
		private string downloadfolder;
		///<summary>If rating notification is enabled, email address will be notified when any ratings is added to this module</summary>
		private string ratingNotificationEmail;
        ///<summary>If comment notification is enabled, email address will be notified when any comments is added to this module</summary>
		private string commentNotificationEmail;
		///<summary>If upload notification is enabled, email address will be notified when any new file is uploaded to this module</summary>
		private string uploadNotificationEmail;
		///<summary>If unmoderated upload notification is enabled, email address will be notified when any new file is uploaded with a different name or path to this module</summary>
		private string unmoderatedUploadNotificationEmail;



		#region Public Property


		///<summary>The maximum size for file to upload</summary>
		public int MaxUploadSize
		{			
			get
			{
				return this.maxUploadSize;
			}
			set
			{
                this.maxUploadSize = value;
			}
		}

		///<summary>If support RSS</summary>
		public bool Rss
		{			
			get
			{
				return this.rss;
			}
			set
			{
				this.rss = value;
			}
		}

		///<summary>If show title</summary>
		public bool ShowTitle
		{			
			get
			{
				return this.showTitle;
			}
			set
			{
				this.showTitle = value;
			}
		}

		///<summary>Inform when any rating has been added</summary>
		public bool RatingNotification
		{			
			get
			{
				return this.ratingNotification;
			}
			set
			{
				this.ratingNotification = value;
			}
		}

		///<summary>Inform when any comments has been added</summary>
		public bool CommentNotification
		{			
			get
			{
				return this.commentNotification;
			}
			set
			{
				this.commentNotification = value;
			}
		}

		///<summary>Inform when any new file has been uploaded</summary>
		public bool UploadNotification
		{			
			get
			{
				return this.uploadNotification;
			}
			set
			{
				this.uploadNotification = value;
			}
		}

		///<summary>Inform when any unmoderated file has been uploaded</summary>
		public bool UnmoderatedUploadNotification
		{			
			get
			{
				return this.unmoderatedUploadNotification;
			}
			set
			{
				this.unmoderatedUploadNotification = value;
			}
		}
	
		public bool AutoPreview
		{			
			get
			{
				return this.autoPreview;
			}
			set
			{
				this.autoPreview = value;
			}
		}
  	
		public bool DefaultLog
		{			
			get
			{
				return this.defaultLog;
			}
			set
			{
				this.defaultLog = value;
			}
		}
	

		///<summary>Default download page size</summary>
		public string PageSize
		{			
			get
			{
				return this.pageSize;
			}
			set
			{
				this.pageSize = value;
			}
		}		

		///<summary>Default sort order, valid value: UpdatedDate,CreatedDate,Title,Hits,Rating,Price</summary> 
		public string SortOrder
		{			
			get
			{
				return this.sortOrder;
			}
			set
			{
				this.sortOrder = value;
			}
		}

		///<summary>Description is planing to show it at thr beginning of the page</summary>
		public string Description
		{			
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}

		///<summary>The template used by this module instance</summary>
		public string Template
		{			
			get
			{
				return this.template;
			}
			set
			{
				this.template = value;
			}
		}
		
		///<summary>Which image set will used to show rating</summary>
		public string RatingsImages
		{			
			get
			{
				return this.ratingsimages;
			}
			set
			{
				this.ratingsimages = value;
			}
		}

		///<summary>Roles can vote for the files</summary>
		public string RatingRoles
		{			
			get
			{
				return this.ratingroles;
			}
			set
			{
				this.ratingroles = value;
			}
		}

		///<summary>Roles can comment for the files</summary>
		public string CommentRoles
		{			
			get
			{
				return this.commentroles;
			}
			set
			{
				this.commentroles = value;
			}
		}

		///<summary>Roles can upload files</summary>
		public string UploadRoles
		{			
			get
			{
				return this.uploadroles;
			}
			set
			{
				this.uploadroles = value;
			}
		}

		///<summary>Roles can upload files with a different name/path than the original file </summary>
		public string UnmoderatedUploadRoles
		{			
			get
			{
                return this.unmoderatedUploadroles;
			}
			set
			{
                this.unmoderatedUploadroles = value;
			}
		}

		///<summary>Roles can download files</summary>
		public string DownloadRoles
		{			
			get
			{
				return this.downloadroles;
			}
			set
			{
				this.downloadroles = value;
			}
		}

		///<summary>Roles can do modification on file list</summary>
		public string ModeratorRoles
		{			
			get
			{
				return this.moderatorroles;
			}
			set
			{
				this.moderatorroles = value;
			}
		}

		///<summary>The base folder that this download module is holding files</summary>
		public string DownloadFolder
		{			
			get
			{
				return this.downloadfolder;
			}
			set
			{
				this.downloadfolder = value;
			}
		}

		///<summary>If rating notification is enabled, email address will be notified when any ratings is added to this module</summary>		
		public string RatingNotificationEmail
		{			
			get
			{
				return this.ratingNotificationEmail;
			}
			set
			{
				this.ratingNotificationEmail = value;
			}
		}

		///<summary>If comment notification is enabled, email address will be notified when any comments is added to this module</summary>
		public string CommentNotificationEmail
		{			
			get
			{
				return this.commentNotificationEmail;
			}
			set
			{
				this.commentNotificationEmail = value;
			}
		}

		///<summary>If upload notification is enabled, email address will be notified when any new file is uploaded to this module</summary>
		public string UploadNotificationEmail
		{			
			get
			{
				return this.uploadNotificationEmail;
			}
			set
			{
				this.uploadNotificationEmail = value;
			}
		}

		///<summary>If unmoderated upload notification is enabled, email address will be notified when any new file is uploaded with a different name or path to this module</summary>
		public string UnmoderatedUploadNotificationEmail
		{			
			get
			{
				return this.unmoderatedUploadNotificationEmail;
			}
			set
			{
				this.unmoderatedUploadNotificationEmail = value;
			}
		}


		#endregion

		/// <summary>
		/// Defaults when a key is absent: upload size 4096, RSS and show title off, all
		/// notifications plus auto preview and default log on, and empty role strings. A stored
		/// value that fails to parse as int or bool also falls back to its default.
		/// </summary>
		public DownloadSetting(int moduleID,  Hashtable setting, string localResourceFile, DotNetNuke.Entities.Portals.PortalSettings PortalSettings)
		{
			this.Settings = setting;
			
			this.moduleId = moduleID;
			this.maxUploadSize = this.getSettingIntValue(DS_MAX_UPLOAD_SIZE, 4096);
			this.rss = this.getSettingBoolValue(DS_RSS, false);
			this.showTitle = this.getSettingBoolValue(DS_SHOW_TITLE, false);

			this.ratingNotification = getSettingBoolValue(DS_RATING_NOTIFICATION, true);
			this.commentNotification = getSettingBoolValue(DS_COMMENT_NOTIFICATION, true);
			this.uploadNotification = this.getSettingBoolValue(DS_UPLOAD_NOTIFICATION, true);
			this.unmoderatedUploadNotification = getSettingBoolValue(DS_UNMODERATED_UPLOAD_NOTIFICATION, true);
			this.autoPreview = getSettingBoolValue(DS_AUTO_PREVIEW, true);
			this.defaultLog = getSettingBoolValue(DS_DEFAULT_LOG, true);

			// The page size stays a string and is not parsed here, so a non-numeric value
			// round-trips unchanged.
			this.pageSize = this.getSettingStringValue(DS_PAGE_SIZE, "5");//default set as 5
			this.sortOrder = this.getSettingStringValue(DS_DEFAULT_SORT_ORDER, "UpdatedDate"); //default set as Updated Date
			this.description = this.getSettingStringValue(DS_DESCRIPTION, "NOTSET");
			this.template = this.getSettingStringValue(DS_TEMPLATE, "default");
			this.ratingsimages = this.getSettingStringValue(DS_RATINGS_IMAGES, "default");
			this.ratingroles = this.getSettingStringValue(DS_RATING_ROLES, "");
            this.commentroles = this.getSettingStringValue(DS_COMMENT_ROLES, "");
			this.uploadroles = this.getSettingStringValue(DS_UPLOAD_ROLES, "");
			this.unmoderatedUploadroles = this.getSettingStringValue(DS_UNMODERATED_UPLOAD_ROLES, "");
			this.downloadroles = this.getSettingStringValue(DS_DOWNLOAD_ROLES, "");
			this.moderatorroles = this.getSettingStringValue(DS_MODERATOR_ROLES, "");
			// With no stored folder, the path is the portal home directory plus DOWNLOAD_FOLDER.
			this.downloadfolder = this.getSettingStringValue(DS_DOWNLOAD_FOLDER, PortalSettings.HomeDirectory + DOWNLOAD_FOLDER);
			// The rating and comment addresses default to the literal "[AUTHOR]". Upload
			// notifications default to the portal's e-mail address.
			this.ratingNotificationEmail = this.getSettingStringValue(DS_RATING_NOTIFICATION_EMAIL, "[AUTHOR]");
            this.commentNotificationEmail = this.getSettingStringValue(DS_COMMENT_NOTIFICATION_EMAIL, "[AUTHOR]");
			this.uploadNotificationEmail = this.getSettingStringValue(DS_UPLOAD_NOTIFICATION_EMAIL, PortalSettings.Email);
			this.unmoderatedUploadNotificationEmail = this.getSettingStringValue(DS_UNMODERATED_UPLOAD_NOTIFICATION_EMAIL, PortalSettings.Email);
		}

		private DotNetNuke.Entities.Modules.ModuleController mModuleCtrl = null;
		
		/// <summary>
		/// The string overload skips null values, so a null string field is never written and its
		/// stored value remains. Int and bool fields are always written.
		/// </summary>
		public void saveSettings()
		{
			setSetting(DS_MAX_UPLOAD_SIZE, this.maxUploadSize);
			setSetting(DS_RSS, this.rss);
			setSetting(DS_SHOW_TITLE, this.showTitle);
			setSetting(DS_RATING_NOTIFICATION, this.ratingNotification);
			setSetting(DS_COMMENT_NOTIFICATION, this.commentNotification);
			setSetting(DS_UPLOAD_NOTIFICATION, this.uploadNotification);
			setSetting(DS_UNMODERATED_UPLOAD_NOTIFICATION, this.unmoderatedUploadNotification);
			setSetting(DS_AUTO_PREVIEW, this.autoPreview);
			setSetting(DS_DEFAULT_LOG, this.defaultLog);

			setSetting(DS_PAGE_SIZE, this.pageSize);
			setSetting(DS_DEFAULT_SORT_ORDER, this.sortOrder);
			setSetting(DS_DESCRIPTION, this.description);
			setSetting(DS_TEMPLATE, this.template);
			setSetting(DS_RATINGS_IMAGES, this.ratingsimages);
			setSetting(DS_RATING_ROLES, this.ratingroles);
            setSetting(DS_COMMENT_ROLES, this.commentroles);
			setSetting(DS_UPLOAD_ROLES, this.uploadroles);
			setSetting(DS_UNMODERATED_UPLOAD_ROLES, this.unmoderatedUploadroles);
			setSetting(DS_DOWNLOAD_ROLES, this.downloadroles);
			setSetting(DS_MODERATOR_ROLES, this.moderatorroles);
			setSetting(DS_DOWNLOAD_FOLDER, this.downloadfolder);
			setSetting(DS_RATING_NOTIFICATION_EMAIL, this.ratingNotificationEmail);
            setSetting(DS_COMMENT_NOTIFICATION_EMAIL, this.commentNotificationEmail);
			setSetting(DS_UPLOAD_NOTIFICATION_EMAIL, this.uploadNotificationEmail);
			setSetting(DS_UNMODERATED_UPLOAD_NOTIFICATION_EMAIL, this.unmoderatedUploadNotificationEmail);
		}


		#region internal functions
		/// <summary>
		/// getInt returns defaultvalue for any input int.Parse rejects, including null, empty text
		/// and numbers beyond the int range.
		/// </summary>
		protected int getInt(string intvalue,int defaultvalue)
		{
			int result = defaultvalue;
			try
			{
				result = int.Parse(intvalue);
			}
			catch
			{
				result = defaultvalue;
			};
			return result;
		}

		/// <summary>
		/// A key that is present but stores null yields an empty string, not the default. The
		/// default applies only when the key is absent.
		/// </summary>
		protected string getSettingStringValue(string keyName, string defaultStr)
		{
			string result = defaultStr;
			if(this.Settings.Contains(keyName))
			{
				// The cast throws InvalidCastException if a non-string value is stored under the
				// key, and it is not caught here.
				result = (string)this.Settings[keyName];
				if(null == result)
					result = "";
			}
			return result;
		}

		protected int getSettingIntValue(string keyName, int defaultInt)
		{
			int result = defaultInt;
			if(this.Settings.Contains(keyName))
			{
				try
				{
					// A stored int or bool that fails to parse or cast is treated as absent. For
					// example, "abc" yields defaultInt.
					result = int.Parse((string)this.Settings[keyName]);
				}
				catch
				{
					result = defaultInt;
				};
			}
			return result;
		}

		protected bool getSettingBoolValue(string keyName, bool defaultBool)
		{
			bool result = defaultBool;
			if(this.Settings.Contains(keyName))
			{
				try
				{
					// bool.Parse accepts "True" and "False" in any letter case, matching what
					// bool.ToString writes in setSetting.
					result = bool.Parse((string)this.Settings[keyName]);
				}
				catch
				{
					result = defaultBool;
				};
			}
			return result;
		}



		/// <summary>
		/// The ModuleController is created on first use and reused for later calls.
		/// </summary>
		protected void setSetting(string keyName, string value)
		{			
			if(null != keyName && null != value)
			{
				if(null == mModuleCtrl)
					mModuleCtrl = new DotNetNuke.Entities.Modules.ModuleController();
				mModuleCtrl.UpdateModuleSetting(this.moduleId, keyName, value);
				
				// Only keys that are missing are added to the in-memory table, so a key already
				// present keeps its old value there after the update.
				if(!this.Settings.Contains(keyName))
					this.Settings[keyName]=value;
			}
		}

		protected void setSetting(string keyName, int value)
		{			
			if(null != keyName)
			{
				if(null == mModuleCtrl)
					mModuleCtrl = new DotNetNuke.Entities.Modules.ModuleController();
				mModuleCtrl.UpdateModuleSetting(this.moduleId, keyName, value.ToString());
				
				if(!this.Settings.Contains(keyName))
					this.Settings[keyName]=value.ToString();
			}
		}

		protected void setSetting(string keyName, bool value)
		{			
			if(null != keyName)
			{
				if(null == mModuleCtrl)
					mModuleCtrl = new DotNetNuke.Entities.Modules.ModuleController();
				mModuleCtrl.UpdateModuleSetting(this.moduleId, keyName, value.ToString());
				
				if(!this.Settings.Contains(keyName))
					this.Settings[keyName]=value.ToString();
			}
		}


		#endregion
	}
}
