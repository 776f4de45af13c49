/*
 * Handles the local participant's UI buttons. Mute and raise-hand each flip a local flag, pass the
 * previous state to the MultipleController on the player, and swap the button sprite. Settings and
 * Menu swap panels and store the entered name. The player is found through the main camera's root,
 * which works because MultipleController destroys the camera on every non-local player.
 */
using UnityEngine;
using UnityEngine.UI;

public class Buttons : MonoBehaviour
{
    GameObject player;

    GameObject raisedhand;

    GameObject muteicon;

    MultipleController playerController;

    bool raised;
    //Boton Set
    bool set;
    //Boton Mute
    bool muted;





    public Button raiseHandButton;
    public Sprite raiseHandImage;
    public Sprite raisedHandImage;
    private void Start()
    {
        raiseHandButton.GetComponent<Image>().sprite = raiseHandImage;

        MuteButton.GetComponent<Image>().sprite = MuteImage;
    }

    public Button MuteButton;
    public Sprite MuteImage;
    public Sprite MutedImage;

    public GameObject menuPanel;
    public GameObject inApp;
    public GameObject settings;
    public GameObject menu;
    public InputField nameField;
    public InputField nameField2;

    /// <summary>
    /// Static, so every Buttons instance shares the last name entered; it changes only when a panel
    /// closes.
    /// </summary>
    private static string name;
    


    public GameObject popup;






    public void ControlsPopup()
    {
        Destroy(popup);

    }

    public void MuteBtn()
    {
        // The player is looked up on first use and then cached, so Camera.main must exist by the
        // first click.
        if (player == null)
            GetPlayer();

        playerController = player.GetComponent<MultipleController>();

        if (!muted)
        {
            // The controller gets the state before the toggle, which is false on the first click,
            // and inverts it itself, so the first click shows the mute icon.
            playerController.Mute(muted);
            muted = true;
            MuteButton.GetComponent<Image>().sprite = MutedImage;
        }
        else
        {
            playerController.Mute(muted);
            muted = false;
            MuteButton.GetComponent<Image>().sprite = MuteImage;
        }
    }

    public void RaiseHand()
    {
        if (player == null)
            GetPlayer();

        playerController = player.GetComponent<MultipleController>();

        if (!raised)
        {
            playerController.RaiseHand(raised);
            raised = true;
            raiseHandButton.GetComponent<Image>().sprite = raisedHandImage;
        }
        else
        {
            playerController.RaiseHand(raised);
            raised = false;
            raiseHandButton.GetComponent<Image>().sprite = raiseHandImage;
        }
    }


    //Settings
    public void Settings()
    {
        // Menu uses the same set flag, so if Menu last opened its panel, this call takes the
        // closing branch instead.
        if (!set)
        {
            menuPanel.SetActive(false);
            settings.SetActive(true);
            set = true;
        }
        else
        {
            menuPanel.SetActive(true);
            settings.SetActive(false);
            set = false;

            // An empty field falls back to Guest; the name is read only when the panel closes.
            if (string.IsNullOrEmpty(nameField.text))
            {
                name = "Guest";
            }
            else
            {
                name = nameField.text;
            }
        }

    }

    public void Menu()
    {
        if (!set)
        {
            inApp.SetActive(false);
            menu.SetActive(true);
            set = true;
        }
        else
        {
            inApp.SetActive(true);
            menu.SetActive(false);
            set = false;

            if (string.IsNullOrEmpty(nameField2.text))
            {
                name = "Guest";
            }
            else
            {
                name = nameField2.text;
            }
        }

    }



    public void Quit()
    {
        UnityEngine.Application.Quit();
    }

    private void GetPlayer()
    {
        player = Camera.main.transform.root.gameObject;
    }

}
