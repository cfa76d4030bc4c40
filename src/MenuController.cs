using UnityEngine;
using UnityEngine.UI;

public class MenuController: MonoBehaviour {
    public int levelCount;
    public Transform levelButtonPrefab;

    private void ChangeToLevel(int levelId)
    {
        // Scenes are named "L" plus a 1-based number; a missing scene makes the click do nothing.
        if (Application.CanStreamedLevelBeLoaded("L" + levelId))
        {
            Application.LoadLevel("L" + levelId);
        }
    }

	// Use this for initialization
	void Start () {
        Transform LevelPanel = transform.Find("LevelButtons/Panel");
        
        for (int i = 0; i < levelCount; i++)
        {
            // Copied per iteration so each click listener captures its own number, not the shared
            // loop variable.
            int levelNumber = i + 1;
            // Create level button
            Transform levelButton = Instantiate(levelButtonPrefab) as Transform;
            // Parent it to the panel
            levelButton.SetParent(LevelPanel, true);
            // Default position is all 0s  
            levelButton.localPosition = Vector3.zero;
            // Get the button object, use it to register a delegate
            Button button = levelButton.GetComponent<Button>();
            Text buttonText = levelButton.Find("Text").GetComponent<Text>();
            buttonText.text = "Level " + levelNumber;
            button.onClick.AddListener(() => { ChangeToLevel(levelNumber); });

            // Determine if the user has completed the previous level.
            // level 1 is always accessible
            if (i != 0)
            {
                // Key "L"+i is the previous level's scene name, set to 1 by PlayerController on
                // reaching its goal.
                if (PlayerPrefs.GetInt("L" + i, 0) != 1)
                {
                    button.interactable = false;
                }
            }
        }
	}
}
