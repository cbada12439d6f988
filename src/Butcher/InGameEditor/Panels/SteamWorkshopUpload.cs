/*
 * Lets the user publish the editor's selected level package to the Steam Workshop. The "Submit
 * selected package" button lists the package's .blv levels, opens a fresh UserGeneratedContent
 * session, loads item.xml (or a blank item) and the preview image, and opens the modal window that
 * ShowUploadWindow draws on each GUI pass. Uploading as new calls CreateItem, and OnCreateItem
 * then copies the returned file ID and runs the same update path as "Update existing item". That
 * path saves item.xml and then calls UpdateItem. The submit and error callbacks close the window,
 * destroy the preview texture and dispose the session. selectedPackage must be set before the
 * button is pressed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Butcher.Game.Level;
using UnityShared.Common;
using UnityShared.IO;
using SteamworksWrapper;
using static SteamworksWrapper.Steam;

namespace Butcher.InGameEditor.Panels
{
	public class SteamWorkshopUpload
	{
		/// <summary>
		/// Read relative to the game path as the source and to the package folder as the copy
		/// target.
		/// </summary>
		private const string defaultPreviewPath = "preview.png";

		private Vector2 workshopScroll = Vector2.zero;
		private UserGeneratedContent workshop;
		private string[] workshopLevelList;
		private bool showFilesInWorkshopPopup;

		private WorkshopItemInfo workshopItem = new WorkshopItemInfo();
		private SteamUpdateParams updateParams = new SteamUpdateParams();
		private bool steamItemLoaded;

		// upload window
		private bool isItemBeingUploaded;
		private bool uploadInitiatedByUser;
		private Texture2D previewTexture;

		private bool showUploadWindow;
		/// <summary>
		/// The window is half the screen wide, starting at a quarter of the width. Its height is
		/// twice the integer Screen.height*8/20: on a 1080-pixel screen that is 432*2 = 864, with y
		/// at 108. These values are fixed when the object is constructed.
		/// </summary>
		private Rect uploadWindowRect = new Rect(Screen.width / 4, Screen.height / 10, (Screen.width / 4) * 2, (Screen.height * 8 / 20) * 2);
		private int steamUploadWindowID = CommonGUI.GetNextContentID();

		public GamePackage selectedPackage;

		private EditorPanel parentPanel;

		public SteamWorkshopUpload(EditorPanel panel)
		{
			parentPanel = panel;
		}

		/// <summary>
		/// Returns full paths of the .blv files directly inside the package's Levels folder,
		/// without subfolders. A missing folder throws, and DrawWorkshopMenu catches that.
		/// </summary>
		private string[] GetCurrentPackageLevelList()
		{
			string levelsPath = selectedPackage.GetPackagePath("Levels");
			if(!Directory.Exists(levelsPath)) throw new DirectoryNotFoundException("Directory doesn't exist: " + levelsPath);

			return Directory.GetFiles(levelsPath, "*.blv");
		}

		public void DrawWorkshopMenu()
		{
			CommonGUI.PushColor(Color.green);
			GUILayout.Space(10);
			GUILayout.Label("Steam Workshop:");
			if(GUILayout.Button("Submit selected package"))
			{
				// Resets the flags so a reopened window starts in the loading state, not the
				// upload or locked state.
				steamItemLoaded = false;
				showUploadWindow = true;
				uploadInitiatedByUser = false;
				isItemBeingUploaded = false;

				try
				{
					workshopLevelList = GetCurrentPackageLevelList();
                }
				catch (System.Exception)
				{
					// Any failure while listing the levels shows zero levels instead of stopping
					// the submission.
					workshopLevelList = new string[0];
                }

				LoadItemData();
			}
			GUILayout.Space(10);
			CommonGUI.PopColor();
		}

		public void ShowUploadWindow()
		{
			if(showUploadWindow)
				GUI.ModalWindow(steamUploadWindowID, uploadWindowRect, SubmitLevelToWorkshopPopup, "Submit level package to Workshop");
		}

		private void LoadItemData()
		{

			string itemXMLPath = selectedPackage.GetPackagePath("item.xml");

			// A new session is created and the three callbacks are subscribed on every submission.
			// CloseWorkshopUploadWindow is what disposes it.
			workshop = UserGeneratedContent.Create();
			workshop.onError += OnWorkshopError;
			workshop.onCreateItem += OnCreateItem;
			workshop.onSubmitItem += OnSubmitItem;

			LoadWorkshopPreview();

			bool shouldCreatePackageItem = true;

			// The fresh params clear the change note and tags from the last session.
			// LoadItemData(item) then refills the tag text.
			updateParams = new SteamUpdateParams();
			updateParams.fileCreationMode = false;

			if(File.Exists(itemXMLPath))
			{
				try
				{
					WorkshopItemInfo newItem = WorkshopItemInfo.FromXML(File.ReadAllText(itemXMLPath));

					LoadItemData(newItem);
					shouldCreatePackageItem = false;
                }
				catch (System.Exception e)
				{
					// A parse or read failure is only logged, and the window falls back to a blank
					// item.
					Debug.LogError(e.Message);
					shouldCreatePackageItem = true;
                }
			}

			if(shouldCreatePackageItem)
			{
				LoadItemData(new WorkshopItemInfo());
            }
		}

		/// <summary>
		/// Checks preview.png, then .jpg, then .gif, and returns the first that exists. With both
		/// png and jpg present, the png wins. Returns an empty string when none exist.
		/// </summary>
		private string GetWorkshopPreviewPath()
		{
			string previewBasePath = selectedPackage.GetPackagePath("preview");
			if(File.Exists(previewBasePath + ".png"))
			{
				previewBasePath = previewBasePath + ".png";
				return previewBasePath;
			}
			if(File.Exists(previewBasePath + ".jpg"))
			{
				previewBasePath = previewBasePath + ".jpg";
				return previewBasePath;
			}
			if(File.Exists(previewBasePath + ".gif"))
			{
				previewBasePath = previewBasePath + ".gif";
				return previewBasePath;
			}
			return string.Empty;
        }

		private void LoadWorkshopPreview()
		{
			// if there's no preview in the package folder, copy the default one
			string previewPath = this.GetWorkshopPreviewPath();
			// An empty path means no preview was found, so the default is copied into the package,
			// overwriting any file of that name.
			if(previewPath.Length == 0)
			{
				string originalPreviewPath = Utils.GetAbsoluteGamePath(defaultPreviewPath);
				previewPath = selectedPackage.GetPackagePath(defaultPreviewPath);

				File.Copy(originalPreviewPath, previewPath, true);
			}

			// Destroying the old texture first keeps repeated Refresh clicks from leaving textures
			// behind.
			if(previewTexture != null)
				Object.Destroy(previewTexture);

			previewTexture = ResourcesExt.LoadTexture(previewPath);
		}

		// steam callbacks

		private void OnCreateItem(WorkshopItemInfo item, bool legalAgreement)
		{
			// Only the file ID is taken from the created item, so the fields the user edited
			// survive. The update then writes that ID into item.xml.
			workshopItem.fileID = item.fileID;
			UpdateWorkshopItemParams();
		}

		private void LoadItemData(WorkshopItemInfo item)
		{
			workshopItem = item;
			// Tags are joined as "a,b" for the editable text field. ParseTags splits them back
			// before upload.
			updateParams.tagsUnparsed = string.Join(",", item.tags.ToArray());
			// Lets the popup switch from "Loading item data..." to the form.
			steamItemLoaded = true;
		}

		private void OnSubmitItem(bool legalAgreement)
		{
			// close window in both cases
			CloseWorkshopUploadWindow();

			// unlock achievement now
			UserStats.UnlockAchievement("workshop");

			// When the flag is set, the question's confirm action opens the item's page through
			// OnAgreementRedirect. Otherwise a plain message is shown.
			if(legalAgreement)
				parentPanel.ShowModalQuestion("Level package updated!\n<color=\"lime\">By submitting this item, you agree to the workshop terms of service.</color>", '<' + "color=\"lime\">Take me to the agreement page</color>", "I'll do it later", OnAgreementRedirect);
			else
				parentPanel.ShowModalMessage("Level package updated!");
		}

		private void OnWorkshopError(SteamworksError error, DetailedResult result)
		{
			if(error == SteamworksError.ERR_CANT_CREATE_WORKSHOP_ITEM)
			{
				parentPanel.ShowModalError("Error creating workshop item: " + result.ToString());
            }
			else
			{
				parentPanel.ShowModalError("Error uploading level package: " + result.ToString());
			}

			// close window
			CloseWorkshopUploadWindow();
		}

		private void CloseWorkshopUploadWindow()
		{
			showUploadWindow = false;
			
			// cleanup
			Object.Destroy(previewTexture);
			// workshop is null afterwards, so any later call needs a new submission to recreate
			// it.
			workshop.Dispose();
			workshop = null;
        }

		private void OnAgreementRedirect()
		{
			string agreementURL = "steam://url/CommunityFilePage/" + workshopItem.fileID.ToString();
			Debug.Log("Navigating to: " + agreementURL);
			Friends.NavigateToURL(agreementURL);
		}

		// UI Stuff

		// show upload window
		private void SubmitLevelToWorkshopPopup(int id)
		{
			// The label column and the field column each take half the window width minus 30.
			float labelWidth = uploadWindowRect.width * 0.5f - 30f;

			// While uploading, the progress is polled on every GUI pass and the early return skips
			// the form.
			if(isItemBeingUploaded)
			{
				GUILayout.Label("Processing...");
				

				ulong bytesProcessed, bytesTotal;
				string status = string.Empty;

				// Statuses not listed here leave the status text empty.
				switch(workshop.TrackUploadProgress(out bytesProcessed, out bytesTotal))
				{
				case ItemUpdateStatus.PreparingContent:
					status = "preparing content";
					break;
				
				case ItemUpdateStatus.UploadingContent:
					status = "uploading content";
					break;

				case ItemUpdateStatus.Config:
					status = "configuring";
					break;
				
				case ItemUpdateStatus.UploadingPreviewFile:
					status = "uploading preview file";
					break;

				case ItemUpdateStatus.CommittingChanges:
					status = "committing changes";
					break;
				}

				GUILayout.Label("Status: " + status);
				GUILayout.Label("Bytes uploaded: " + bytesProcessed + "/" + bytesTotal);
				// The percentage is floored: 512 of 2048 bytes shows 25. A zero total shows 0 and
				// avoids dividing by zero.
				GUILayout.Label("Progress: " + ((bytesTotal > 0) ? (System.Math.Floor((double)bytesProcessed / (double)bytesTotal * 100.0)) : (0.0)) + "%");
				return;
			}
			if(!steamItemLoaded)
			{
				GUILayout.Label("Loading item data...");
				return;
			}

			// begin window contents
			CommonGUI.PushEnabled(!uploadInitiatedByUser);

			workshopScroll = GUILayout.BeginScrollView(workshopScroll, GUILayout.Height(uploadWindowRect.height - 55));

			// list levels included in the package,this will be readonly
			CommonGUI.PushColor(Color.yellow);

			// The click is stored in a local and applied only after the list, so the level labels
			// drawn in this pass match the state at its start.
			bool showFilesInWorkshop = showFilesInWorkshopPopup;

			if(GUILayout.Button(workshopLevelList.Length + " levels in the package"))
				showFilesInWorkshop = !showFilesInWorkshop;

			if(showFilesInWorkshopPopup)
			{
				for(int i=0; i<workshopLevelList.Length; i++)
					GUILayout.Label(Path.GetFileNameWithoutExtension(workshopLevelList[i]));

				GUILayout.Space(20);
			}

			CommonGUI.PopColor();

			showFilesInWorkshopPopup = showFilesInWorkshop;

			// package title (required)
			DrawTextField(ref workshopItem.title, "Package Title", 128, labelWidth);

			// description (optional)
			DrawTextAreaField(ref workshopItem.description, "Description", 8000, labelWidth);

			// visibility (enum)
			GUILayout.BeginHorizontal();
			GUILayout.Label("Visibility:", GUILayout.Width(labelWidth));
			GUILayout.BeginVertical();

			// Each toggle shows whether it equals the current visibility, so clicking one sets the
			// value and the others turn off on the next pass, like radio buttons.
			if(GUILayout.Toggle(workshopItem.visibility == PublishedFileVisibility.Public, "Public", GUILayout.Width(labelWidth)))
				workshopItem.visibility = PublishedFileVisibility.Public;

			if(GUILayout.Toggle(workshopItem.visibility == PublishedFileVisibility.FriendsOnly, "Friends Only", GUILayout.Width(labelWidth)))
				workshopItem.visibility = PublishedFileVisibility.FriendsOnly;

			if(GUILayout.Toggle(workshopItem.visibility == PublishedFileVisibility.Private, "Private", GUILayout.Width(labelWidth)))
				workshopItem.visibility = PublishedFileVisibility.Private;

			GUILayout.EndVertical();
			GUILayout.EndHorizontal();

			// update language (optional, leave blank for current one)
			// this is the iso language code
			DrawTextField(ref workshopItem.updateLanguage, "Update Language", 0, labelWidth);

			// tags (optional, can have an unlimited number of tags, separated by ',')
			DrawTextField(ref updateParams.tagsUnparsed, "Tags (separated by \",\")", 0, labelWidth);
			GUILayout.Space(10);

			// preview file (preview.png, preview.jpg or preview.gif in the package folder, size must be under 1MB)
			// load it into a texture and show it in the editor
			GUILayout.BeginHorizontal();

			GUILayout.BeginVertical(GUILayout.Width(labelWidth));
			GUILayout.Label("Preview (preview.png, preview.jpg or preview.gif in the package folder, size under 1MB):", GUILayout.Width(labelWidth));

			if(GUILayout.Button("Refresh"))
				LoadWorkshopPreview();

			GUILayout.EndVertical();
			GUILayout.Box(previewTexture, GUILayout.Width(128), GUILayout.Height(128));
			GUILayout.EndHorizontal();

			// change note (displayed when an item is updated)
			GUILayout.Space(10);
			DrawTextAreaField(ref updateParams.changeNote, "Change Note", 0, labelWidth);

			GUILayout.Space(20);

			// dismiss scroll view
			GUILayout.EndScrollView();

			// show buttons
			// Upload to previously created item
			// Upload as new item
			// Cancel

			// buttons use flexible space to take the remaining space
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			// "Update existing item" is offered only when the loaded item is not reported invalid.
			if(!workshopItem.IsInvalid())
			{
				CommonGUI.PushColor(Color.green);
				if(GUILayout.Button("Update existing item"))
					UploadWorkshopItem(false);
				CommonGUI.PopColor();
			}

			if(GUILayout.Button("Upload as new item"))
				UploadWorkshopItem(true);

			if(GUILayout.Button("Cancel"))
				showUploadWindow = false;

			GUILayout.EndHorizontal();

			// restore gui state
			CommonGUI.PopEnabled();
		}

		/// <summary>
		/// Tags, the preview path and the content folder (the package root) are set before either
		/// branch. CreateItem finishes later in OnCreateItem.
		/// </summary>
		private void UploadWorkshopItem(bool asNew)
		{
			uploadInitiatedByUser = true;
			ParseTags();
			workshopItem.previewImagePath = this.GetWorkshopPreviewPath();
			workshopItem.contentFolderPath = selectedPackage.GetPackagePath(string.Empty);

			if(asNew)
				workshop.CreateItem(WorkshopFileType.First);
			else
				UpdateWorkshopItemParams();
		}

		private void SaveItemXML()
		{
			try
			{
				string itemXMLPath = selectedPackage.GetPackagePath("item.xml");
				// Written as UTF-8 so the next submission restores the fields and file ID. A
				// failure is only logged and the upload continues.
				File.WriteAllText(itemXMLPath, workshopItem.ToXML(), System.Text.Encoding.UTF8);
			}
			catch (System.Exception)
			{
				Debug.LogError("Couldn't save item data.");
			}
		}

		private void UpdateWorkshopItemParams()
		{
			SaveItemXML();

			// A non-empty result means the parameters were rejected; only the first error is
			// shown.
			UpdateParamErrors[] result = workshop.UpdateItem(workshopItem, updateParams.changeNote);

			if(result.Length > 0)
			{
				parentPanel.ShowModalError("Error with parameter: " + result[0].ToString());
				CloseWorkshopUploadWindow();
			}

			isItemBeingUploaded = true;
		}

		// parses tags in
		private void ParseTags()
		{
			workshopItem.tags.Clear();
			// "a, b ,,c" becomes "a", "b", "", "c" after trimming: empty entries are kept.
			string[] tags = updateParams.tagsUnparsed.Split(',');

			for(int i=0; i<tags.Length; i++)
				tags[i] = tags[i].Trim();

			workshopItem.tags.AddRange(tags);
        }

		private void DrawTextField(ref string field, string title, int maxLength, float width)
		{
			GUILayout.BeginHorizontal();
			// A maxLength of 0 means no limit. A positive value adds the MaxLengthText count to
			// the label and passes the text through LimitChars before editing.
			if(maxLength > 0)
			{
				GUILayout.Label(title + " (" + CommonGUI.MaxLengthText(field, maxLength) + "):", GUILayout.Width(width));
				field = GUILayout.TextField(CommonGUI.LimitChars(field, maxLength), GUILayout.Width(width));
			}
			else
			{
				GUILayout.Label(title + ":", GUILayout.Width(width));
				field = GUILayout.TextField(field, GUILayout.Width(width));
			}
			GUILayout.EndHorizontal();
		}

		private void DrawTextAreaField(ref string field, string title, int maxLength, float width)
		{
			GUILayout.BeginHorizontal();
			if(maxLength > 0)
			{
				GUILayout.Label(title + " (" + CommonGUI.MaxLengthText(field, maxLength) + "):", GUILayout.Width(width));
				field = GUILayout.TextArea(CommonGUI.LimitChars(field, maxLength), GUILayout.Width(width), GUILayout.Height(70));
			}
			else
			{
				GUILayout.Label(title + ":", GUILayout.Width(width));
				field = GUILayout.TextArea(field, GUILayout.Width(width), GUILayout.Height(70));
			}
			GUILayout.EndHorizontal();
		}

		// helper class for params
		private class SteamUpdateParams
		{
			public bool fileCreationMode;

			/// <summary>
			/// changeNote is passed to UpdateItem. tagsUnparsed holds the raw comma-separated text
			/// that ParseTags reads.
			/// </summary>
			public string changeNote = string.Empty;
			public string tagsUnparsed = string.Empty;
		}
	}
}
