/*
 * Opens the start-fairy window on the world map HUD and, when it hides, presses the first story
 * level on the map. ContinueButtonClick hides it, firing the handler added in OnPreShow; with more
 * than one active fairy, scene index 2 then loads with the Starting loading screen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartFairyWindow : ManagedWindow<INoModel>
{
    public static void Initialize()
    {
        var window = AnimatedPanel.Load("gui/StartFairyWindow");
        window.transform.SetParent(GlobalMapMain.Current.Hud.transform);
        // SetParent keeps the world transform, so local scale is reset to 1 under the HUD.
        window.transform.localScale = new Vector3(1, 1, 1);

        var panel = window.GetComponent<AnimatedPanel>();
        panel.Show(0.5f);
        AnalyticsController.Instance.EventUI("StartFairyWindow", string.Empty);
    }

    public override void OnPreShow(params object[] prms)
    {
        base.OnPreShow(prms);
        this.OnHideEvent += () =>
        {
            string firstLevel = GameGlobals.Instance.StoryLine.GetAllLevels()[0].Name;
            GlobalMapMain.Current.LevelPointPressed(firstLevel, null);

            if (GameGlobals.Instance.Fairys.GetActiveCount() > 1)
            {
                GameGlobals.Instance.LoadingSceenType = LoadingScreenType.Starting;
                SceneManager.LoadScene(2);
            }
        };
    }

    public void ContinueButtonClick()
    {
        this.OnHide();
    }
}
