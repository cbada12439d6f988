# Between story levels GameManager runs this script with args = [Action<LevelBrowser>]: it shows the
# level browser page of the game menu and hands the browser to the game, which shows the next level.
callback = args[0]
browser_page = GameMenu.MainMenu.transform.Find("Inside/LevelBrowserPage").GetComponent[SubMenu]()
browser_page.Activate()
callback(browser_page.GetComponentInChildren[LevelBrowser](True))
