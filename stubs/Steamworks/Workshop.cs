// Stand-in for the Workshop part of the game's Steamworks wrapper (Steam is not available here): an
// uploaded item is copied into Steam/Workshop/<file id>/ under the persistent data path, and every item
// there counts as subscribed and installed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SteamworksWrapper
{
	public static partial class Steam
	{
		[Flags]
		public enum WorkshopItemState
		{
			None = 0,
			Subscribed = 1,
			Installed = 4,
			NeedsUpdate = 8,
			Downloading = 16,
			DownloadPending = 32,
		}

		public enum ItemUpdateStatus
		{
			Invalid,
			Config,
			PreparingContent,
			UploadingContent,
			UploadingPreviewFile,
			CommittingChanges,
		}

		public enum PublishedFileVisibility
		{
			Public,
			FriendsOnly,
			Private,
		}

		public enum WorkshopFileType
		{
			First,
		}

		public enum SteamworksError
		{
			ERR_CANT_CREATE_WORKSHOP_ITEM,
			ERR_CANT_UPDATE_WORKSHOP_ITEM,
		}

		public enum DetailedResult
		{
			IOFailure,
		}

		public enum UpdateParamErrors
		{
			FileID,
			ContentFolder,
			PreviewImage,
		}

		internal static string WorkshopFolder
		{
			get { return Path.Combine(DataFolder, "Workshop"); }
		}

		/// <summary>The data of one Workshop item as the uploader edits it; kept as XML beside the content.</summary>
		public class WorkshopItemInfo
		{
			public ulong fileID;
			public string title = string.Empty;
			public string description = string.Empty;
			public string updateLanguage = string.Empty;
			public PublishedFileVisibility visibility;
			public List<string> tags = new List<string>();
			public string previewImagePath = string.Empty;
			public string contentFolderPath = string.Empty;

			private static readonly XmlSerializer serializer = new XmlSerializer(typeof(WorkshopItemInfo));

			public static WorkshopItemInfo FromXML(string xml)
			{
				using (var reader = new StringReader(xml))
				{
					return (WorkshopItemInfo)serializer.Deserialize(reader);
				}
			}

			public string ToXML()
			{
				using (var writer = new StringWriter())
				{
					serializer.Serialize(writer, this);
					return writer.ToString();
				}
			}

			/// <summary>An item without a file ID has not been created on the Workshop.</summary>
			public bool IsInvalid()
			{
				return fileID == 0;
			}
		}

		public class WorkshopItem
		{
			private readonly ulong fileID;
			private readonly string folder;
			private bool installed;

			internal WorkshopItem(ulong fileID)
			{
				this.fileID = fileID;
				folder = Path.Combine(WorkshopFolder, fileID.ToString());
				RefreshInstallInfo();
			}

			public ulong GetFileID()
			{
				return fileID;
			}

			public string GetFolder()
			{
				return folder;
			}

			public WorkshopItemState GetState()
			{
				return WorkshopItemState.Subscribed | (installed ? WorkshopItemState.Installed : WorkshopItemState.None);
			}

			public void RefreshInstallInfo()
			{
				installed = Directory.Exists(folder);
			}

			/// <summary>The content is already on this machine; there is nothing to download.</summary>
			public bool Download()
			{
				// Nothing is downloaded here: the result is true only when the item's folder
				// already exists, whereas Steam's download call queues a download.
				RefreshInstallInfo();
				return installed;
			}

			public bool TrackDownloadProgress(out ulong downloaded, out ulong total)
			{
				RefreshInstallInfo();
				downloaded = total = installed ? FolderSize(folder) : 0;
				return installed;
			}
		}

		public static class UGC
		{
			public static WorkshopItem[] GetSubscribedItems()
			{
				var items = new List<WorkshopItem>();
				if (!initialized || !Directory.Exists(WorkshopFolder))
				{
					return items.ToArray();
				}
				foreach (ulong id in ItemIDs())
				{
					items.Add(new WorkshopItem(id));
				}
				return items.ToArray();
			}
		}

		/// <summary>
		/// One upload session. CreateItem and UpdateItem answer through onCreateItem, onSubmitItem or
		/// onError on the next frame, as Steam's call results do.
		/// </summary>
		public class UserGeneratedContent : IDisposable
		{
			public Action<SteamworksError, DetailedResult> onError;
			public Action<WorkshopItemInfo, bool> onCreateItem;
			public Action<bool> onSubmitItem;

			private bool disposed;
			private ItemUpdateStatus uploadStatus = ItemUpdateStatus.Invalid;
			private ulong uploadBytes;

			private UserGeneratedContent()
			{
			}

			public static UserGeneratedContent Create()
			{
				return new UserGeneratedContent();
			}

			public void CreateItem(WorkshopFileType type)
			{
				try
				{
					// Unlike Steam, which assigns published file IDs on its servers, this stub
					// picks one more than the largest numeric folder name under Workshop, or 1
					// when there is none, and creates that folder at once.
					ulong id = 1;
					foreach (ulong existing in ItemIDs())
					{
						id = Math.Max(id, existing + 1);
					}
					Directory.CreateDirectory(Path.Combine(WorkshopFolder, id.ToString()));
					Answer(() => onCreateItem?.Invoke(new WorkshopItemInfo { fileID = id }, false));
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					Answer(() => onError?.Invoke(SteamworksError.ERR_CANT_CREATE_WORKSHOP_ITEM, DetailedResult.IOFailure));
				}
			}

			/// <summary>Checks the item's parameters, then replaces the item's content with a copy of its content folder.</summary>
			public UpdateParamErrors[] UpdateItem(WorkshopItemInfo item, string changeNote)
			{
				var errors = new List<UpdateParamErrors>();
				string itemFolder = Path.Combine(WorkshopFolder, item.fileID.ToString());
				if (item.IsInvalid() || !Directory.Exists(itemFolder))
				{
					errors.Add(UpdateParamErrors.FileID);
				}
				if (string.IsNullOrEmpty(item.contentFolderPath) || !Directory.Exists(item.contentFolderPath))
				{
					errors.Add(UpdateParamErrors.ContentFolder);
				}
				if (!string.IsNullOrEmpty(item.previewImagePath) && !File.Exists(item.previewImagePath))
				{
					errors.Add(UpdateParamErrors.PreviewImage);
				}
				if (errors.Count > 0)
				{
					return errors.ToArray();
				}
				try
				{
					// The stub only swaps the local folder for a copy of the content folder and
					// reports success on the next frame. The change note, title, description,
					// tags, visibility and preview image are not stored anywhere, whereas Steam
					// keeps them with the item.
					Directory.Delete(itemFolder, true);
					CopyFolder(item.contentFolderPath, itemFolder);
					uploadBytes = FolderSize(itemFolder);
					uploadStatus = ItemUpdateStatus.CommittingChanges;
					Answer(() =>
					{
						uploadStatus = ItemUpdateStatus.Invalid;
						onSubmitItem?.Invoke(false);
					});
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					Answer(() => onError?.Invoke(SteamworksError.ERR_CANT_UPDATE_WORKSHOP_ITEM, DetailedResult.IOFailure));
				}
				return errors.ToArray();
			}

			public ItemUpdateStatus TrackUploadProgress(out ulong processed, out ulong total)
			{
				processed = total = uploadStatus == ItemUpdateStatus.Invalid ? 0 : uploadBytes;
				return uploadStatus;
			}

			public void Dispose()
			{
				disposed = true;
			}

			private void Answer(Action callback)
			{
				QueueCallback(() =>
				{
					if (!disposed)
					{
						callback();
					}
				});
			}
		}

		private static IEnumerable<ulong> ItemIDs()
		{
			var ids = new List<ulong>();
			if (Directory.Exists(WorkshopFolder))
			{
				foreach (string dir in Directory.GetDirectories(WorkshopFolder))
				{
					ulong id;
					if (ulong.TryParse(Path.GetFileName(dir), out id))
					{
						ids.Add(id);
					}
				}
			}
			ids.Sort();
			return ids;
		}

		private static void CopyFolder(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
			{
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
			}
			foreach (string dir in Directory.GetDirectories(from))
			{
				CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
			}
		}

		private static ulong FolderSize(string folder)
		{
			ulong size = 0;
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
			{
				size += (ulong)new FileInfo(file).Length;
			}
			return size;
		}
	}
}
