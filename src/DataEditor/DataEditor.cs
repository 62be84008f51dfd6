/*
 * Builds an in-game editor panel for the selected item, using reflection to read each component's
 * attributes and create toggles, sliders, dropdowns, input fields, text displays and buttons. Each
 * control writes straight back into the component's field and then raises the editing item's
 * ItemDataChangedAction. EditItem clears the old state, calls CreateUI once per eligible
 * component, then OpenEditor shows the panels either one at a time or stacked on a single page.
 * StopEditingItem and CloseEditor undo this and reset the shared static state (EditingItem,
 * componentIndex, savedPosition). Input in Update (a long press, or the E key) starts and stops
 * editing through StartEdit.
 */
using PolyMap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UITransitions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Language;

public class DataEditor : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; every static method reaches the scene UI through it, so exactly one
    /// DataEditor must be awake before any of them is called.
    /// </summary>
    private static DataEditor instance;
    /// <summary>
    /// The item whose components are being edited, or null. Every control listener reads it when it
    /// fires, so it is the item current at that moment that gets the change event.
    /// </summary>
    public static Item EditingItem { get; private set; }
    [SerializeField] private GameObject scrollbar;
    /// <summary>
    /// One root RectTransform per component panel, in creation order. OpenEditor and
    /// AdjustComponentIndex index into this list, and CreateUI replaces entries in place when a
    /// panel is rebuilt.
    /// </summary>
    private List<RectTransform> editorPanels = new List<RectTransform>();
    [SerializeField] private List<GameObject> adjustComponentIndexButtons = new List<GameObject>();
    /// <summary>
    /// Index of the panel shown in multi-page mode; CloseEditor resets it to 0.
    /// </summary>
    private static int componentIndex = 0;
    /// <summary>
    /// World y of the single-page scroll content, saved when switching items without closing the
    /// UI. Zero means nothing is saved, so OpenEditor never restores a real position of 0.
    /// </summary>
    private static float savedPosition = 0;

    /// <summary>
    /// CreateUI expects dataHolderPrefab to have its content at child 2/0/0, a ScrollRect two
    /// levels above that, and a UILanguageSetter and Text for the title somewhere under the root.
    /// </summary>
    [SerializeField] private GameObject dataHolderPrefab, togglePrefab, iconTogglePrefab, sliderPrefab, dropdownPrefab, inputFieldPrefab, buttonPrefab, presetButtonPrefab, controlButtonPrefab, stringDisplayPrefab;

    private void Awake()
    {
        instance = this;
        // Unsubscribed in OnDestroy so the static event does not keep calling a destroyed editor.
        ItemManager.ItemDestroyedAction += HandleItemDestruction;
    }

    private void OnDestroy()
    {
        ItemManager.ItemDestroyedAction -= HandleItemDestruction;
    }

    /// <summary>
    /// True once the current touch has moved more than 5 units from where it went down. It is only
    /// recomputed while false or on a new touch, so once set it stays set until the next Began
    /// phase.
    /// </summary>
    bool touchMoved;
    void Update()
    {
        // Touch handling runs only for a single finger in the default touch mode; anything else
        // falls through to the keyboard check.
        if (Input.touchCount == 1 && PolyHelper.touchControlMode == PolyHelper.TouchControlMode.Default)
        {
            if (Input.GetTouch(0).phase != TouchPhase.Ended)
            {
                // Touches over UI elements are ignored here so that editor controls can be used
                // without starting or stopping an edit.
                if (!EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
                {
                    if (!touchMoved || Input.GetTouch(0).phase == TouchPhase.Began)
                    {
                        touchMoved = Input.GetTouch(0).phase == TouchPhase.Moved && Vector2.Distance(Input.GetTouch(0).position, PolyHelper.pointerPositionLastPointerDown) > 5f;
                    }

                    // A press held for 0.3 seconds or longer without moving counts as a long press
                    // and opens the editor for the item under the pointer.
                    if (PolyHelper.pointerHeldDownDuration >= 0.3f)
                    {
                        if (!touchMoved)
                        {
                            StartEdit();
                        }
                    }
                    // A fresh touch on the scene while no UI object is selected closes the editor.
                    if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began && !EventSystem.current.currentSelectedGameObject)
                    {
                        StopEditingItem();
                    }
                    // Returning here means the E key is not checked on a frame when a touch on the
                    // scene was handled.
                    return;
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.E))
        {
            // Skipped while typing so the E key can be entered into text fields.
            if (!Globals.IsAnyTextFieldSelected())
            {
                StartEdit();
            }
        }
    }

    /// <summary>
    /// Builds one panel for a component and adds it to editorPanels, or replaces the entry at
    /// insertTo when rebuilding after a conditional field changes. Components whose type has no
    /// DataEditorComponent attribute get no panel. sectionTitle, if given, is put in brackets above
    /// the panel title.
    /// </summary>
    void CreateUI(MonoBehaviour component, bool useSamePage = false, int insertTo = -1, Transform parent = null, string sectionTitle = "")
    {
        if (!parent)
        {
            // The default parent is the shared scroll content that EditItem resets and
            // StopEditingItem empties.
            parent = transform.GetChild(3).GetChild(0).GetChild(0);
        }
        string componentTitle = "";
        foreach (Attribute a in System.Attribute.GetCustomAttributes(component.GetType()))
        {
            if (a is DataEditorComponent)
            {
                componentTitle = (a as DataEditorComponent).nameTranslationString;
            }
        }
        if (componentTitle == "")
        {
            return;
        }
        // The scrollbar stays hidden unless the component type carries a DataEditorScrollbar
        // attribute, checked below.
        SetScrollbar(false);
        // content is three levels below the instantiated holder, so content.parent.parent.parent
        // throughout this method is the panel root.
        RectTransform content = Instantiate(dataHolderPrefab, parent).GetComponent<RectTransform>().GetChild(2).GetChild(0).GetChild(0).GetComponent<RectTransform>();
        content.parent.parent.parent.GetComponentInChildren<Language.UILanguageSetter>().key = componentTitle;
        content.parent.parent.parent.GetComponentInChildren<Language.UILanguageSetter>().UpdateText();
        if (sectionTitle != string.Empty)
        {
            string currentTitle = content.parent.parent.parent.GetComponentInChildren<Text>().text;
            content.parent.parent.parent.GetComponentInChildren<Text>().text = "[" + sectionTitle + "]\n" + currentTitle;
        }
        // In single-page mode the outer editor ScrollRect scrolls all panels together and each
        // panel's own ScrollRect is off; otherwise each panel scrolls by itself.
        if (useSamePage)
        {
            transform.GetChild(3).GetComponent<ScrollRect>().enabled = true;
            content.parent.parent.GetComponent<ScrollRect>().enabled = false;
        }
        else
        {
            transform.GetChild(3).GetComponent<ScrollRect>().enabled = false;
            content.parent.parent.GetComponent<ScrollRect>().enabled = true;
        }

        content.anchoredPosition = Vector3.zero;
        content.ForceUpdateRectTransforms();
        // Running y cursor. Each Add method first subtracts its own height from it and grows
        // content by the same amount, so controls stack downward starting from 80.
        float yPosition = 80;
        foreach (Attribute a in System.Attribute.GetCustomAttributes(component.GetType()))
        {
            if (a is DataEditorComponentControlButtons)
            {
                AddComponentControlButtons(content, component, (a as DataEditorComponentControlButtons).methodNames, (a as DataEditorComponentControlButtons).iconNames, ref yPosition);
            }
            if (a is DataEditorScrollbar)
            {
                SetScrollbar(true);
            }
        }

        // Items and item data found through reference attributes; after this panel is added, each
        // of their additionalComponents gets a panel of its own.
        List<Item> references = new List<Item>();
        List<Item.Data> referenceDatas = new List<Item.Data>();
        List<string> referenceDataTitles = new List<string>();
        // Fields that conditional attributes depend on. Controls bound to these fields rebuild the
        // panel when they change, so rows that depend on them appear or disappear.
        List<FieldInfo> references_conditionalFields = new List<FieldInfo>();

        Dictionary<FieldInfo, object> fieldsWithUIElements = new Dictionary<FieldInfo, object>();
        foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        {
            foreach (Attribute a in System.Attribute.GetCustomAttributes(f))
            {
                // When a condition is not met the attribute loop stops, so attributes after it on
                // the same field are not processed and that field gets no control.
                if (a is DataEditorConditional)
                {
                    DataEditorConditional dataEditorConditional = a as DataEditorConditional;
                    references_conditionalFields.Add(component.GetType().GetField(dataEditorConditional.fieldName));
                    // Values are compared as strings through ToString on both sides, so an enum
                    // field is compared by its member name.
                    if (component.GetType().GetField(dataEditorConditional.fieldName).GetValue(component).ToString() != dataEditorConditional.requiredValueForVisibility.ToString())
                    {
                        break;
                    }
                }
                if (a is DataEditorInverseConditional)
                {
                    DataEditorInverseConditional dataEditorInverseConditional = a as DataEditorInverseConditional;
                    references_conditionalFields.Add(component.GetType().GetField(dataEditorInverseConditional.fieldName));
                    if (component.GetType().GetField(dataEditorInverseConditional.fieldName).GetValue(component).ToString() == dataEditorInverseConditional.requiredValueForInvisibility.ToString())
                    {
                        break;
                    }
                }
                if (a is DataEditorToggle)
                {
                    DataEditorToggle dataEditorToggle = a as DataEditorToggle;
                    // Adding a second control-producing attribute to the same field would throw
                    // here, because the dictionary key is the field.
                    fieldsWithUIElements.Add(f, AddToggle(content, component, f, dataEditorToggle.nameTranslationString, ref yPosition));
                }
                if (a is DataEditorToggleArray)
                {
                    DataEditorToggleArray dataEditorToggle = a as DataEditorToggleArray;
                    // Toggle arrays are not entered in fieldsWithUIElements, so they never trigger
                    // a panel rebuild.
                    AddToggleArray(content, component, dataEditorToggle.fieldNames, dataEditorToggle.iconNames, ref yPosition);
                }
                if (a is DataEditorSlider)
                {
                    DataEditorSlider dataEditorSlider = a as DataEditorSlider;
                    fieldsWithUIElements.Add(f, AddSlider(content, component, f, dataEditorSlider.nameTranslationString, dataEditorSlider.min, dataEditorSlider.max, dataEditorSlider.wholeNumbers, dataEditorSlider.divideByTen, dataEditorSlider.showNumbers, dataEditorSlider.zeroIsInfinite, dataEditorSlider.presets, ref yPosition));
                }
                if (a is DataEditorDropdown)
                {
                    DataEditorDropdown dataEditorDropdown = a as DataEditorDropdown;
                    fieldsWithUIElements.Add(f, AddDropdown(content, component, f, dataEditorDropdown.nameTranslationString, dataEditorDropdown.itemTranslationStrings, ref yPosition));
                }
                if (a is DataEditorStringDropdown)
                {
                    DataEditorStringDropdown dataEditorDropdown = a as DataEditorStringDropdown;
                    fieldsWithUIElements.Add(f, AddStringDropdown(content, component, f, dataEditorDropdown.nameTranslationString, ref yPosition));
                }
                if (a is DataEditorInputField)
                {
                    DataEditorInputField dataEditorInputField = a as DataEditorInputField;
                    fieldsWithUIElements.Add(f, AddInputField(content, component, f, dataEditorInputField.nameTranslationString, ref yPosition));
                }
                if (a is DataEditorStringDisplay)
                {
                    DataEditorStringDisplay dataEditorStringDisplay = a as DataEditorStringDisplay;
                    fieldsWithUIElements.Add(f, AddStringDisplay(content, component, f, dataEditorStringDisplay.displayTranslationString, ref yPosition));
                }
                if (a is DataEditorItemReference)
                {
                    // The cast throws if the field holds something other than an Item; a null
                    // value is added as null and later skipped by the empty catch.
                    references.Add(((Item)f.GetValue(component)));
                }
                if (a is DataEditorItemDataReference)
                {
                    referenceDatas.Add(((Item.Data)f.GetValue(component)));
                    referenceDataTitles.Add((a as DataEditorItemDataReference).sectionTranslationString);
                }
            }
        }
        // Only conditions found on fields are in references_conditionalFields at this point;
        // conditions on methods are added by the loop further down.
        foreach (var d in fieldsWithUIElements)
        {
            if (references_conditionalFields.IndexOf(d.Key) != -1)
            {
                // Exact type checks, so a control whose runtime type derives from Toggle, Slider,
                // Dropdown or InputField gets no rebuild listener.
                if (d.Value.GetType() == typeof(Toggle))
                {
                    (d.Value as Toggle).onValueChanged.AddListener((a) =>
                    {
                        // because we do all the changing here, we need to reload the panel if we are using one editor panel that hides conditional parts of the data editor.
                        CreateUI(component, useSamePage, editorPanels.IndexOf(content.parent.parent.parent.GetComponent<RectTransform>()));
                    });
                }
                if (d.Value.GetType() == typeof(Slider))
                {
                    (d.Value as Slider).onValueChanged.AddListener((a) =>
                    {
                        // because we do all the changing here, we need to reload the panel if we are using one editor panel that hides conditional parts of the data editor.
                        CreateUI(component, useSamePage, editorPanels.IndexOf(content.parent.parent.parent.GetComponent<RectTransform>()));
                    });
                }
                if (d.Value.GetType() == typeof(Dropdown))
                {
                    (d.Value as Dropdown).onValueChanged.AddListener((a) =>
                    {
                        // because we do all the changing here, we need to reload the panel if we are using one editor panel that hides conditional parts of the data editor.
                        CreateUI(component, useSamePage, editorPanels.IndexOf(content.parent.parent.parent.GetComponent<RectTransform>()));
                    });
                }
                if (d.Value.GetType() == typeof(InputField))
                {
                    (d.Value as InputField).onValueChanged.AddListener((a) =>
                    {
                        // because we do all the changing here, we need to reload the panel if we are using one editor panel that hides conditional parts of the data editor.
                        CreateUI(component, useSamePage, editorPanels.IndexOf(content.parent.parent.parent.GetComponent<RectTransform>()));
                    });
                }
            }
        }

        // Methods go through the same conditional checks as fields; a DataEditorButton becomes a
        // parameterless button placed below all field controls.
        foreach (MethodInfo m in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        {
            foreach (Attribute a in System.Attribute.GetCustomAttributes(m))
            {
                if (a is DataEditorConditional)
                {
                    DataEditorConditional dataEditorConditional = a as DataEditorConditional;
                    references_conditionalFields.Add(component.GetType().GetField(dataEditorConditional.fieldName));
                    if (component.GetType().GetField(dataEditorConditional.fieldName).GetValue(component).ToString() != dataEditorConditional.requiredValueForVisibility.ToString())
                    {
                        break;
                    }
                }
                if (a is DataEditorInverseConditional)
                {
                    DataEditorInverseConditional dataEditorInverseConditional = a as DataEditorInverseConditional;
                    references_conditionalFields.Add(component.GetType().GetField(dataEditorInverseConditional.fieldName));
                    if (component.GetType().GetField(dataEditorInverseConditional.fieldName).GetValue(component).ToString() == dataEditorInverseConditional.requiredValueForInvisibility.ToString())
                    {
                        break;
                    }
                }
                if (a is DataEditorButton)
                {
                    DataEditorButton dataEditorButton = a as DataEditorButton;
                    AddButton(content, component, m, dataEditorButton.nameTranslationString, ref yPosition);
                }
            }
        }
        // The shared parent grows by this panel's content height so the outer scroll area can
        // reach every stacked panel.
        parent.GetComponent<RectTransform>().sizeDelta += new Vector2(0, -content.rect.y);
        // The panel root keeps its own width and takes the height that the Add methods built up on
        // content.
        Vector2 sizeDelta = new Vector2(content.parent.parent.parent.GetComponent<RectTransform>().sizeDelta.x, content.sizeDelta.y);
        content.parent.parent.parent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
        if (insertTo == -1)
        {
            // Referenced components are only expanded for new panels; a rebuild through insertTo
            // does not create their panels again.
            editorPanels.Add(content.parent.parent.parent.GetComponent<RectTransform>());//add this to the editor data
            foreach (Item r in references)
            {
                try
                {
                    foreach (MonoBehaviour m in r.data.additionalComponents)
                    {
                        CreateUI(m);
                    }
                }
                catch { }
            }
            foreach (var d in referenceDatas)
            {
                try
                {
                    foreach (MonoBehaviour d2 in d.additionalComponents)
                    {
                        // IndexOf returns the first matching entry, so two equal data references
                        // both take the first one's title.
                        string itemTitle = referenceDataTitles[referenceDatas.IndexOf(d)];
                        // The section key names a field on the current language object, which is
                        // read by reflection to get the translated title.
                        string itemTitleString = (string)UILanguage.CurrentLanguage.GetType().GetField(itemTitle).GetValue(UILanguage.CurrentLanguage);
                        CreateUI(d2, false, -1, null, itemTitleString);
                    }
                }
                catch { }
            }
        }
        else
        {
            // Rebuilding destroys the old panel and puts the new root at the same index, so page
            // order and componentIndex still line up.
            Destroy(editorPanels[insertTo].gameObject);
            editorPanels[insertTo] = content.parent.parent.parent.GetComponent<RectTransform>();
        }
    }

    #region UI Creation Methods
    /// <summary>
    /// Lays out one row of icon buttons across 460 units, each calling a named parameterless public
    /// method. With 4 buttons each is 460/4 − 2.5·3 = 107.5 wide and starts at 117.5·i, so the last
    /// one ends exactly at 352.5 + 107.5 = 460.
    /// </summary>
    object AddComponentControlButtons(RectTransform content, MonoBehaviour component, string[] methodNames, string[] iconNames, ref float yPosition)
    {
        yPosition -= 90;
        content.sizeDelta += new Vector2(0, 90);
        int buttonCount = methodNames.Length;
        float pageWidth = 460f;
        float singleWidth = pageWidth / buttonCount;
        float extraWidth = 2.5f;
        singleWidth -= extraWidth * (buttonCount - 1);
        List<Button> buttons = new List<Button>();
        for (int i = 0; i < buttonCount; i++)
        {
            Button generatedButton = Instantiate(controlButtonPrefab, new Vector3(0, yPosition), Quaternion.identity, content).GetComponent<Button>();
            generatedButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPosition);
            generatedButton.GetComponent<RectTransform>().sizeDelta = new Vector2(singleWidth, generatedButton.GetComponent<RectTransform>().sizeDelta.y);
            generatedButton.GetComponent<RectTransform>().localPosition += new Vector3((singleWidth + extraWidth * buttonCount) * i, 0f);
            generatedButton.GetComponentInChildren<Image>().sprite = DataEditorIcons.GetIconSprite(iconNames[i]);
            generatedButton.GetComponentInChildren<Image>().transform.eulerAngles = DataEditorIcons.GetIconRotation(iconNames[i]);
            // GetMethod with no binding flags finds only public methods; iconNames must have at
            // least as many entries as methodNames.
            MethodInfo generatedMethodInfo = component.GetType().GetMethod(methodNames[i]);
            generatedButton.onClick.AddListener(() =>
            {
                // Unlike AddButton, these clicks do not raise ItemDataChangedAction.
                generatedMethodInfo.Invoke(component, new object[] { });
            });
            buttons.Add(generatedButton);
        }
        return buttons;
    }
    /// <summary>
    /// A labelled checkbox bound to a bool field; the field must hold a bool or the cast below
    /// throws.
    /// </summary>
    object AddToggle(RectTransform content, MonoBehaviour component, FieldInfo field, string nameTranslationString, ref float yPosition)
    {
        yPosition -= 110;
        content.sizeDelta += new Vector2(0, 110);
        Toggle generatedToggle = Instantiate(togglePrefab, new Vector3(0, yPosition), Quaternion.identity, content).GetComponent<Toggle>();
        generatedToggle.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPosition);
        generatedToggle.GetComponentInChildren<UILanguageSetter>().key = nameTranslationString;
        generatedToggle.GetComponentInChildren<UILanguageSetter>().UpdateText();

        // The initial value is set before the listener is added, so loading the panel does not
        // write back or raise a change event.
        generatedToggle.isOn = (bool)field.GetValue(component);
        generatedToggle.onValueChanged.AddListener((a) =>
        {
            field.SetValue(component, generatedToggle.isOn);
            EditingItem.ItemDataChangedAction?.Invoke();
        });
        return generatedToggle;
    }
    /// <summary>
    /// One icon toggle per named bool field, laid out in a row the same way as the control buttons.
    /// Children 0 and 1 of the prefab both get the icon.
    /// </summary>
    object AddToggleArray(RectTransform content, MonoBehaviour component, string[] fieldNames, string[] iconNames, ref float yPosition)
    {
        yPosition -= 80;
        content.sizeDelta += new Vector2(0, 80);
        int toggleCount = fieldNames.Length;
        float pageWidth = 460f;
        float singleWidth = pageWidth / toggleCount;
        float extraWidth = 2.5f;
        singleWidth -= extraWidth * (toggleCount - 1);
        List<Toggle> toggles = new List<Toggle>();
        for (int i = 0; i < toggleCount; i++)
        {
            Toggle generatedToggle = Instantiate(iconTogglePrefab, new Vector3(0, yPosition), Quaternion.identity, content).GetComponent<Toggle>();
            generatedToggle.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPosition);
            generatedToggle.GetComponent<RectTransform>().sizeDelta = new Vector2(singleWidth, generatedToggle.GetComponent<RectTransform>().sizeDelta.y);
            generatedToggle.GetComponent<RectTransform>().localPosition += new Vector3((singleWidth + extraWidth * toggleCount) * i, 0f);
            generatedToggle.transform.GetChild(0).GetComponent<Image>().sprite = DataEditorIcons.GetIconSprite(iconNames[i]);
            generatedToggle.transform.GetChild(1).GetComponent<Image>().sprite = DataEditorIcons.GetIconSprite(iconNames[i]);

            FieldInfo generatedFieldInfo = component.GetType().GetField(fieldNames[i]);

            generatedToggle.isOn = (bool)generatedFieldInfo.GetValue(component);
            generatedToggle.onValueChanged.AddListener((a) =>
            {
                generatedFieldInfo.SetValue(component, generatedToggle.isOn);
                EditingItem.ItemDataChangedAction?.Invoke();
            });
            toggles.Add(generatedToggle);
        }
        return toggles;
    }
    /// <summary>
    /// A labelled slider bound to an int or float field, with optional preset buttons on an extra
    /// row. Fields of any other type show a slider whose value is never written back.
    /// </summary>
    object AddSlider(RectTransform content, MonoBehaviour component, FieldInfo field, string nameTranslationString, float min, float max, bool wholeNumbers, bool divideByTen, bool showNumbers, bool zeroIsInfinite, float[] presets, ref float yPosition)
    {
        yPosition -= 150;
        content.sizeDelta += new Vector2(0, 150);
        Slider generatedSlider = Instantiate(sliderPrefab, new Vector3(0, yPosition), Quaternion.identity, content).GetComponent<Slider>();
        generatedSlider.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPosition);

        generatedSlider.GetComponentInChildren<UILanguageSetter>().key = nameTranslationString;
        generatedSlider.GetComponentInChildren<UILanguageSetter>().UpdateText();

        generatedSlider.minValue = min;
        generatedSlider.maxValue = max;
        generatedSlider.wholeNumbers = wholeNumbers;

        // SliderDisplay children handle how the number is shown, including the divide-by-ten and
        // zero-as-infinite options.
        foreach (var t in generatedSlider.GetComponentsInChildren<SliderDisplay>())
        {
            t.divideByTen = divideByTen;
            t.zeroIsInfinite = zeroIsInfinite;
        }

        if (!showNumbers)
        {
            // When numbers are hidden, every Text whose object name does not contain "Label" is
            // disabled, leaving only the title visible.
            foreach (var t in generatedSlider.GetComponentsInChildren<Text>())
            {
                if (!t.gameObject.name.Contains("Label"))
                {
                    t.enabled = false;
                }
            }
        }

        // Set before any listener is attached, so the initial sync does not write to the field.
        generatedSlider.value = Convert.ToSingle(field.GetValue(component));
        if (field.GetValue(component).GetType() == typeof(int))
        {
            generatedSlider.onValueChanged.AddListener((a) =>
            {
                // The float's text form is parsed, so int fields need wholeNumbers set on the
                // attribute for the text to contain no fraction.
                field.SetValue(component, int.Parse(generatedSlider.value.ToString()));
                EditingItem.ItemDataChangedAction?.Invoke();
            });
        }
        else if (field.GetValue(component).GetType() == typeof(float))
        {
            generatedSlider.onValueChanged.AddListener((a) =>
            {
                field.SetValue(component, generatedSlider.value);
                EditingItem.ItemDataChangedAction?.Invoke();
            });
        }

        if (presets.Length != 0)
        {
            yPosition -= 110;
            // Preset widths for 3 presets: 460/3 − 20 ≈ 133.33, plus a third of that ≈ 177.78,
            // spacing 187.78, final width ≈ 181.11.
            float presetSize = (460f / presets.Length) - (10f * (presets.Length - 1));
            presetSize += presetSize / presets.Length;
            float spacingSize = presetSize + 10;
            presetSize += (10f / presets.Length);//increase width
            for (int i = 0; i < presets.Length; i++)
            {
                Button generatedToggle = Instantiate(presetButtonPrefab, new Vector3(0, yPosition), Quaternion.identity, content).GetComponent<Button>();
                generatedToggle.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPosition);
                generatedToggle.GetComponent<RectTransform>().sizeDelta = new Vector2(presetSize, generatedToggle.GetComponent<RectTransform>().sizeDelta.y);
                generatedToggle.GetComponent<RectTransform>().localPosition += new Vector3(spacingSize * i, 0f);
                // The label's translation setter is removed so it cannot overwrite the raw preset
                // number set on the next line.
                Destroy(generatedToggle.GetComponentInChildren<UILanguageSetter>());
                generatedToggle.GetComponentInChildren<Text>().text = presets[i].ToString();
                // Copied into a local so each listener keeps its own preset value rather than
                // sharing the loop variable.
                float f = presets[i];
                generatedToggle.onClick.AddListener(() =>
                {
                    // Setting the slider value fires the slider's own listener, which writes the
                    // field; the presets then raise the change event a second time.
                    generatedSlider.value = f;
                    EditingItem.ItemDataChangedAction?.Invoke();
                });
            }
            content.sizeDelta += new Vector2(0, 110);
        }
        return generatedSlider;
    }
    /// <summary>
    /// A dropdown bound either to an enum field, where options follow the enum declaration order,
    /// or to an int field used directly as the option index.
    /// </summary>
    object AddDropdown(RectTransform content, MonoBehaviour component, FieldInfo field, string nameTranslationString, string[] itemTranslationStrings, ref float yPosition)
    {
        yPosition -= 150;
        content.sizeDelta += new Vector2(0, 150);
        Dropdown generatedDropdown = Instantiate(dropdownPrefab, new Vector3(0, yPosition), Quaternion.identity, content).GetComponent<Dropdown>();
        generatedDropdown.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPosition);

        generatedDropdown.transform.GetChild(0).GetComponent<UILanguageSetter>().key = nameTranslationString;
        generatedDropdown.transform.GetChild(0).GetComponent<UILanguageSetter>().UpdateText();
            if (field.GetValue(component).GetType().IsEnum)
            {
                // enumList maps option index to the enum's int value. For an enum declared as A =
                // 1, B = 5, option 1 writes 5. itemTranslationStrings needs one entry per enum
                // member.
                Array enumArray = Enum.GetValues(field.GetValue(component).GetType());
                List<int> enumList = new List<int>();
                for (int i = 0; i < enumArray.Length; i++)
                {
                    // Unboxing to int requires the enum's underlying type to be int.
                    enumList.Add((int)enumArray.GetValue(i));
                    generatedDropdown.AddOptions(new List<string> { itemTranslationStrings[i] });
                    generatedDropdown.GetComponent<UILanguageSetter>().keys.Add(itemTranslationStrings[i]);
                }
                generatedDropdown.GetComponent<UILanguageSetter>().UpdateText();
                // If the current value is not a declared member, IndexOf yields −1 and the
                // dropdown gets that as its value.
                generatedDropdown.value = enumList.IndexOf((int)field.GetValue(component));
                generatedDropdown.RefreshShownValue();
                generatedDropdown.onValueChanged.AddListener((a) =>
                {
                    field.SetValue(component, enumList[generatedDropdown.GetComponent<Dropdown>().value]);
                    EditingItem.ItemDataChangedAction?.Invoke();
                });
            }
            else if (field.GetValue(component).GetType() == typeof(int))
            {
                for (int i = 0; i < itemTranslationStrings.Length; i++)
                {
                    generatedDropdown.AddOptions(new List<string> { itemTranslationStrings[i] });
                    generatedDropdown.GetComponent<UILanguageSetter>().keys.Add(itemTranslationStrings[i]);
                }
                generatedDropdown.GetComponent<UILanguageSetter>().UpdateText();
                // For int fields the stored number is the option index itself, so it should stay
                // within 0 to the option count minus one.
                generatedDropdown.value = (int)field.GetValue(component);
                generatedDropdown.RefreshShownValue();
                generatedDropdown.onValueChanged.AddListener((a) =>
                {
                    field.SetValue(component, generatedDropdown.GetComponent<Dropdown>().value);
                    EditingItem.ItemDataChangedAction?.Invoke();
                });
            }
            else
            {
                Debug.LogError("[DataEditor] Unsupported type for dropdown. Type is: " + field.GetValue(component).GetType());
            }
        return generatedDropdown;
    }
    /// <summary>
    /// A dropdown over string values. It reads two companion fields on the same component, named
    /// after the bound field with _Options and _DisplayValues appended: the stored values and their
    /// translation keys.
    /// </summary>
    object AddStringDropdown(RectTransform content, MonoBehaviour component, FieldInfo field, string nameTranslationString, ref float yPosition)
    {
        yPosition -= 150;
        content.sizeDelta += new Vector2(0, 150);
        Dropdown generatedDropdown = Instantiate(dropdownPrefab, new Vector3(0, yPosition), Quaternion.identity, content).GetComponent<Dropdown>();
        generatedDropdown.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPosition);

        generatedDropdown.transform.GetChild(0).GetComponent<UILanguageSetter>().key = nameTranslationString;
        generatedDropdown.transform.GetChild(0).GetComponent<UILanguageSetter>().UpdateText();

        // GetField without binding flags finds only public fields, so both companion arrays must
        // be public.
        FieldInfo optionsField = component.GetType().GetField(field.Name + "_Options");
        FieldInfo displayValuesField = component.GetType().GetField(field.Name + "_DisplayValues");

        if (optionsField.GetValue(component).GetType() == typeof(string[]))
        {
            string[] options = (string[])optionsField.GetValue(component);
            string[] displayValues = (string[])displayValuesField.GetValue(component);

            for (int i = 0; i < options.Length; i++)
            {
                generatedDropdown.AddOptions(new List<string> { options[i] });
                // Option text is replaced by UILanguageSetter from the display keys, so
                // displayValues needs at least as many entries as options.
                generatedDropdown.GetComponent<UILanguageSetter>().keys.Add(displayValues[i]);
            }
            generatedDropdown.GetComponent<UILanguageSetter>().UpdateText();
            int targetIndex = 0;
            string[] optionsArray = optionsField.GetValue(component) as string[];
            for (int i = 0; i < optionsArray.Length; i++)
            {
                // Ordinal string equality. If no option matches, the selection falls back to index
                // 0.
                if (optionsArray[i] == (string)field.GetValue(component))
                {
                    targetIndex = i;
                    break;
                }
            }
            generatedDropdown.value = targetIndex;
            generatedDropdown.RefreshShownValue();
            generatedDropdown.onValueChanged.AddListener((a) =>
            {
                field.SetValue(component, optionsArray[generatedDropdown.value]);
                EditingItem.ItemDataChangedAction?.Invoke();
            });
            // Writing the selection back right away normalises the field: a value not in _Options
            // becomes the first option as soon as the panel opens, with no change event.
            field.SetValue(component, optionsArray[generatedDropdown.value]);
        }
        else
        {
            Debug.LogError("[DataEditor] Unsupported type for string dropdown. Type is: " + field.GetValue(component).GetType());
        }
        return generatedDropdown;
    }
    /// <summary>
    /// A labelled text box bound to a string field. Every edit, not just on submit, writes the
    /// field and raises the change event.
    /// </summary>
    object AddInputField(RectTransform content, MonoBehaviour component, FieldInfo field, string nameTranslationString, ref float yPosition)
    {
        yPosition -= 110;
        content.sizeDelta += new Vector2(0, 110);
        InputField generatedInputField = Instantiate(inputFieldPrefab, new Vector3(0, yPosition), Quaternion.identity, content).GetComponent<InputField>();
        generatedInputField.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPosition);

        generatedInputField.GetComponentInChildren<UILanguageSetter>().key = nameTranslationString;
        generatedInputField.GetComponentInChildren<UILanguageSetter>().UpdateText();

        generatedInputField.text = (string)field.GetValue(component);
        generatedInputField.onValueChanged.AddListener((a) =>
        {
            field.SetValue(component, generatedInputField.text);
            EditingItem.ItemDataChangedAction?.Invoke();
        });
        return generatedInputField;
    }
    /// <summary>
    /// A labelled button that calls a parameterless method on the component and then raises the
    /// change event.
    /// </summary>
    object AddButton(RectTransform content, MonoBehaviour component, MethodInfo method, string nameTranslationString, ref float yPosition)
    {
        yPosition -= 110;
        content.sizeDelta += new Vector2(0, 110);
        Button generatedButton = Instantiate(buttonPrefab, new Vector3(0, yPosition), Quaternion.identity, content).GetComponent<Button>();
        generatedButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPosition);

        generatedButton.GetComponentInChildren<UILanguageSetter>().key = nameTranslationString;
        generatedButton.GetComponentInChildren<UILanguageSetter>().UpdateText();

        generatedButton.onClick.AddListener(() =>
        {
            method.Invoke(component, new object[] { });
            EditingItem.ItemDataChangedAction?.Invoke();
        });
        return generatedButton;
    }
    /// <summary>
    /// Read-only text showing a string field's value at the time the panel is built; it is not
    /// refreshed later.
    /// </summary>
    object AddStringDisplay(RectTransform content, MonoBehaviour component, FieldInfo field, string titleTranslationString, ref float yPosition)
    {
        yPosition -= 130;
        content.sizeDelta += new Vector2(0, 130);
        Text generatedText = Instantiate(stringDisplayPrefab, new Vector3(0, yPosition), Quaternion.identity, content).GetComponentInChildren<Text>();
        generatedText.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yPosition);

        generatedText.transform.parent.GetComponentInChildren<UILanguageSetter>().key = titleTranslationString;
        generatedText.transform.parent.GetComponentInChildren<UILanguageSetter>().UpdateText();

        generatedText.text = (string)field.GetValue(component);
        // Returns the prefab root, which matches none of the rebuild type checks in CreateUI.
        return generatedText.transform.parent.gameObject;
    }
    #endregion


    void SetScrollbar(bool setTo)
    {
        scrollbar.SetActive(setTo);
    }

    /// <summary>
    /// Toggles editing from the pointer: a different item under the pointer is opened. With mouse
    /// or keyboard, pointing at nothing or at the current item closes the editor; touch controls
    /// never close it through this path.
    /// </summary>
    void StartEdit()
    {
        Item itemInFrontOfMouse = ItemManager.GetProminentItemInFrontOfMouse(true, null);

        if (itemInFrontOfMouse && itemInFrontOfMouse != EditingItem && !PolyHelper.pointInFrontOfPointer)
        {
            EditItem(itemInFrontOfMouse);
        }
        else if (!PolyHelper.UsingTouchControls)
        {
            if (!itemInFrontOfMouse || itemInFrontOfMouse == EditingItem)
            {
                StopEditingItem();
            }
        }
    }

    /// <summary>
    /// Swaps the editor to a new item. The previous item is stopped without closing the UI so the
    /// window stays open and, in single-page mode, its scroll position is saved for OpenEditor.
    /// </summary>
    public static void EditItem(Item item)
    {
        StopEditingItem(false);
        if (!item)
        {
            return;
        }
        EditingItem = item;
        ItemManager.StartItemEdit.Invoke(item);
        // The shared content is reset to the top and to zero height because each CreateUI call
        // adds its panel's height to it.
        instance.transform.GetChild(3).GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
        instance.transform.GetChild(3).GetChild(0).GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(instance.transform.GetChild(3).GetChild(0).GetChild(0).GetComponent<RectTransform>().sizeDelta.x, 0f);
        if (item.onlyEditAdditionalComponents)
        {
            foreach (MonoBehaviour c in item.data.additionalComponents)
            {
                instance.CreateUI(c, item.useDataEditorSinglePage);
            }
        }
        else
        {
            // Every MonoBehaviour on the item is passed in, including the item script itself;
            // CreateUI skips those without a DataEditorComponent attribute.
            foreach (MonoBehaviour component in item.GetComponents(typeof(MonoBehaviour)))
            {
                instance.CreateUI(component, item.useDataEditorSinglePage);
            }
            for (int i = 0; i < item.transform.childCount; i++)
            {
                // Components on direct children always get separate pages, regardless of the
                // item's single-page setting.
                foreach (MonoBehaviour component in item.transform.GetChild(i).GetComponents(typeof(MonoBehaviour)))
                {
                    instance.CreateUI(component);
                }
            }
        }

        // These three item ids open the second panel when one exists, skipping the first.
        if (EditingItem.data.id == 48 || EditingItem.data.id == 7 || EditingItem.data.id == 37)//dont load default page
        {
            if (instance.editorPanels.Count > 1)
            {
                OpenEditor(1);
            }
            else
            {
                OpenEditor(0);
            }
        }
        else
        {
            OpenEditor(0);
        }
        // Page switching buttons are shown only in multi-page mode with more than one panel.
        if (instance.editorPanels.Count > 0 && !item.useDataEditorSinglePage)
        {
            if (instance.editorPanels.Count == 1)
            {
                foreach (GameObject go in instance.adjustComponentIndexButtons)
                {
                    if (go)
                    {
                        go.SetActive(false);
                    }
                }
            }
            else
            {
                foreach (GameObject go in instance.adjustComponentIndexButtons)
                {
                    if (go)
                    {
                        go.SetActive(true);
                    }
                }
            }
        }
        else
        {
            foreach (GameObject go in instance.adjustComponentIndexButtons)
            {
                if (go)
                {
                    go.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Ends the current edit. CloseEditor runs first, while EditingItem is still set, so it can
    /// save the single-page scroll position; then EndItemEdit is raised and all panels are
    /// destroyed.
    /// </summary>
    public static void StopEditingItem(bool closeUI = true)
    {
        CloseEditor(closeUI);
        if (EditingItem)
        {
            ItemManager.EndItemEdit.Invoke(EditingItem);
            EditingItem = null;
        }
        for (int i = 0; i < instance.editorPanels.Count; i++)
        {
            if (instance.editorPanels[i])
            {
                Destroy(instance.editorPanels[i].gameObject);
            }
        }
        Transform content = instance.transform.GetChild(3).GetChild(0).GetChild(0);
        // Also destroys leftover children of the shared content that are no longer in
        // editorPanels.
        for (int i = 0; i < content.childCount; i++)
        {
            Destroy(content.GetChild(i).gameObject);
        }
        // Unity's Destroy takes effect at the end of the frame, so clearing the list here only
        // drops the references.
        instance.editorPanels.Clear();
    }

    /// <summary>
    /// In single-page mode every panel is shown and stacked under the previous one, and index is
    /// ignored. Otherwise only the panel at index is shown; an index out of range returns without
    /// opening the window.
    /// </summary>
    static void OpenEditor(int index)
    {
        EventSystem.current.SetSelectedGameObject(null);
        if (EditingItem.useDataEditorSinglePage)
        {
            for (int i = 0; i < instance.editorPanels.Count; i++)
            {
                if (i != 0)
                {
                    // Each panel starts where the previous panel's rect ends, measured from that
                    // panel's anchored y.
                    instance.editorPanels[i].anchoredPosition = new Vector2(0, instance.editorPanels[i - 1].anchoredPosition.y + instance.editorPanels[i - 1].rect.y);
                }
                instance.editorPanels[i].gameObject.SetActive(true);
            }
            // The saved position is applied once and then cleared, so later opens start from the
            // top.
            if (savedPosition != 0)
            {
                instance.transform.GetChild(3).GetChild(0).GetChild(0).position = new Vector3(instance.transform.GetChild(3).GetChild(0).GetChild(0).position.x, savedPosition, instance.transform.GetChild(3).GetChild(0).GetChild(0).position.z);
                savedPosition = 0;
            }
        }
        else
        {
            DeactivateAllEditorPanels();
            if (index + 1 <= instance.editorPanels.Count)
            {
                instance.editorPanels[index].gameObject.SetActive(true);
            }
            else
            {
                return;
            }
        }
        instance.GetComponent<UIMovement>().OpenButton();
    }
    /// <summary>
    /// Resets paging. With closeUI false the window stays open and only the single-page scroll y is
    /// remembered for the next OpenEditor.
    /// </summary>
    public static void CloseEditor(bool closeUI = true, bool instant = false)
    {
        componentIndex = 0;
        if (closeUI)
        {
            instance.GetComponent<UIMovement>().Close(instant, false);
        }
        else
        {
            if (EditingItem && EditingItem.useDataEditorSinglePage)
            {
                savedPosition = instance.transform.GetChild(3).GetChild(0).GetChild(0).GetComponent<RectTransform>().position.y;
            }
        }
        EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Moves between pages with wrap-around at both ends. With 3 panels, index 2 + 1 gives 0 and
    /// index 0 − 1 gives 2; an adjustment that overshoots by more than one also lands on the first
    /// or last panel, not the modulo position.
    /// </summary>
    public void AdjustComponentIndex(int adjustment)
    {
        if (EditingItem.useDataEditorSinglePage)
        {
            return;
        }
        DeactivateAllEditorPanels();
        if (componentIndex + adjustment > editorPanels.Count - 1)
        {
            componentIndex = 0;
        }
        else if (componentIndex + adjustment < 0)
        {
            componentIndex = editorPanels.Count - 1;
        }
        else
        {
            componentIndex += adjustment;
        }
        OpenEditor(componentIndex);
    }

    /// <summary>
    /// Panels already destroyed compare equal to null in Unity; they are removed walking backwards
    /// so the removals do not shift indices still to be checked.
    /// </summary>
    static void DeactivateAllEditorPanels()
    {
        if (EditingItem.useDataEditorSinglePage)
        {
            return;
        }
        for (int i = instance.editorPanels.Count - 1; i >= 0; i--)
        {
            if (!instance.editorPanels[i])
            {
                instance.editorPanels.RemoveAt(i);
            }
        }
        foreach (RectTransform rt in instance.editorPanels)
        {
            rt.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Closes the window when the item being edited is destroyed.
    /// </summary>
    void HandleItemDestruction(Item item)
    {
        if (item == EditingItem)
        {
            CloseEditor();
        }
    }
}
