/*
 * Draws a progress strip that maps distances from 0 to the level's finish onto x positions from
 * -153 to 181. Start places the vehicle marker, the best-distance marker, three gem markers, the
 * cup and the coin count from ManagerPrefs for the current level. ManagerScene then calls
 * SetPosition each frame before the finish and CheckCup when the cup is awarded.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuMap : MonoBehaviour
{
    private const int _IMAGE_AUTO_X_MIN = -153;
    private const int _IMAGE_AUTO_X_MAX = 181;
    private const int _IMAGE_AUTO_Y = -8;
    /// <summary>
    /// The strip width, equal to _IMAGE_AUTO_X_MAX minus _IMAGE_AUTO_X_MIN.
    /// </summary>
    private const int _IMAGE_AUTO_DISTANCE = 334;
    private const int _IMAGE_GEM_Y = -10;

    public ManagerPrefs manager_prefs;
    public Image image_cup;
    public Image image_auto;
    public Image image_best;
    public Image image_gem_a;
    public Image image_gem_b;
    public Image image_gem_c;
    public Text text_coin;
    public Sprite[] sprites_auto;

    private RectTransform rect_transform_image_auto;
    private float _image_auto_x;
    private int _distance_finish;

    private void Start()
    {
        manager_prefs = FindObjectOfType<ManagerPrefs>();
        rect_transform_image_auto = image_auto.rectTransform;
        // The best marker uses the same vehicle sprite as the live marker.
        image_auto.overrideSprite = sprites_auto[manager_prefs.auto];
        image_best.overrideSprite = sprites_auto[manager_prefs.auto];
        rect_transform_image_auto.anchoredPosition = new Vector2(_IMAGE_AUTO_X_MIN, _IMAGE_AUTO_Y);

        _distance_finish = Constants.Init.FINISH[manager_prefs.level];

        int best = manager_prefs.distance[manager_prefs.level];
        // A stored best distance of 0 means no recorded progress, so the best marker is hidden.
        if (best == 0)
        {
            image_best.gameObject.SetActive(false);
        }
        else
        {
            image_best.gameObject.SetActive(true);
            // All the operands are ints, so the division truncates. For example, best 500 with
            // finish 1000 gives 334 * 500 / 1000 = 167, and 167 - 153 = 14.
            _image_auto_x = _IMAGE_AUTO_DISTANCE * best / _distance_finish + _IMAGE_AUTO_X_MIN;
            image_best.rectTransform.anchoredPosition = new Vector2(_image_auto_x, _IMAGE_AUTO_Y);
        }

        SetGemA();
        SetGemB();
        SetGemC();
        CheckCup();
        text_coin.text = manager_prefs.coins.ToString();
    }

    public void CheckCup()
    {
        image_cup.gameObject.SetActive(manager_prefs.cup[manager_prefs.level] != 0);
    }

    public void SetCoins()
    {
        text_coin.text = manager_prefs.coins.ToString();
    }

    public void SetGemA()
    {
        SetGem(image_gem_a, manager_prefs.gem_a[manager_prefs.level]);
    }

    public void SetGemB()
    {
        SetGem(image_gem_b, manager_prefs.gem_b[manager_prefs.level]);
    }

    public void SetGemC()
    {
        SetGem(image_gem_c, manager_prefs.gem_c[manager_prefs.level]);
    }

    private void SetGem(Image image_gem, int gem_distance)
    {
        // This is integer division like the best marker. The position is only used when
        // gem_distance is positive, and 0 hides the gem.
        float x = _IMAGE_AUTO_DISTANCE * gem_distance / _distance_finish + _IMAGE_AUTO_X_MIN;
        if (gem_distance > 0)
        {
            image_gem.gameObject.SetActive(true);
            image_gem.rectTransform.anchoredPosition = new Vector2(x, _IMAGE_GEM_Y);
        }
        else
        {
            image_gem.gameObject.SetActive(false);
        }
    }

    public void SetPosition(float x)
    {
        // Here x is a float, so the division is not truncated. For example, 250 with finish 1000
        // gives 83.5 - 153 = -69.5.
        _image_auto_x = _IMAGE_AUTO_DISTANCE * x / _distance_finish + _IMAGE_AUTO_X_MIN;
        rect_transform_image_auto.anchoredPosition = new Vector2(_image_auto_x, _IMAGE_AUTO_Y);
    }
}
