/*
 * Stand-in for BoneLib's BoneMenu: pages of elements under one root page. The elements act when
 * pressed as in the game: a function runs its action, a bool toggles, an int or float steps by its
 * increment within its bounds (reverse steps down), an enum cycles through its values, and a page
 * link opens its page. Opening a page raises Menu.OnPageOpened.
 */
using UnityEngine;

namespace BoneLib.BoneMenu;

/// <summary>
/// Menu.OpenPage, Page and the elements only keep the menu in managed lists and raise OnPageOpened;
/// this stub draws no in-game menu. CreatePage also ignores maxElements, so a page's elements are
/// never split across paged subpages as BoneLib splits them.
/// </summary>
public static class Menu
{
    public static event Action<Page> OnPageOpened;

    public static Page CurrentPage { get; private set; }

    public static void OpenPage(Page page)
    {
        CurrentPage = page;
        OnPageOpened?.Invoke(page);
    }

    public static void OpenParentPage() => OpenPage(CurrentPage?.Parent ?? Page.Root);
}

public sealed class Page
{
    private readonly List<Element> elements = new();

    private Page(string name, Color color, Page parent)
    {
        Name = name;
        Color = color;
        Parent = parent;
    }

    public static Page Root { get; } = new("BoneMenu", Color.white, null);

    public string Name { get; }
    public Color Color { get; }
    public Page Parent { get; }
    public IReadOnlyList<Element> Elements => elements;

    public Page CreatePage(string name, Color color, int maxElements = 0, bool createLink = true)
    {
        var page = new Page(name, color, this);
        if (createLink)
            elements.Add(new PageLinkElement(page));
        return page;
    }

    public FunctionElement CreateFunction(string name, Color color, Action callback)
        => Add(new FunctionElement(name, color, callback));

    public BoolElement CreateBool(string name, Color color, bool startValue, Action<bool> callback)
        => Add(new BoolElement(name, color, startValue, callback));

    public IntElement CreateInt(string name, Color color, int startValue, int increment, int minValue, int maxValue, Action<int> callback)
        => Add(new IntElement(name, color, startValue, increment, minValue, maxValue, callback));

    public FloatElement CreateFloat(string name, Color color, float startValue, float increment, float minValue, float maxValue, Action<float> callback)
        => Add(new FloatElement(name, color, startValue, increment, minValue, maxValue, callback));

    public EnumElement CreateEnum(string name, Color color, Enum value, Action<Enum> callback)
        => Add(new EnumElement(name, color, value, callback));

    public void RemoveAll() => elements.Clear();

    private T Add<T>(T element) where T : Element
    {
        elements.Add(element);
        return element;
    }
}

public abstract class Element
{
    protected Element(string name, Color color)
    {
        ElementName = name;
        ElementColor = color;
    }

    public string ElementName { get; set; }
    public Color ElementColor { get; set; }

    /// <summary>What the element shows after its name, if anything.</summary>
    public virtual string Display => "";

    public abstract void Press(bool reverse = false);
}

public sealed class PageLinkElement : Element
{
    internal PageLinkElement(Page page) : base(page.Name, page.Color) => Page = page;

    public Page Page { get; }

    public override string Display => ">";

    public override void Press(bool reverse = false) => Menu.OpenPage(Page);
}

public sealed class FunctionElement : Element
{
    private readonly Action callback;

    internal FunctionElement(string name, Color color, Action callback) : base(name, color) => this.callback = callback;

    public override void Press(bool reverse = false) => callback?.Invoke();
}

/// <summary>An element holding a value that a press steps to the next one.</summary>
public abstract class ValueElement<T> : Element
{
    private readonly Func<T, bool, T> step;
    private readonly Action<T> callback;

    private protected ValueElement(string name, Color color, T value, Func<T, bool, T> step, Action<T> callback) : base(name, color)
    {
        Value = value;
        this.step = step;
        this.callback = callback;
    }

    public T Value { get; private set; }

    public override string Display => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);

    public override void Press(bool reverse = false)
    {
        Value = step(Value, reverse);
        callback?.Invoke(Value);
    }
}

public sealed class BoolElement : ValueElement<bool>
{
    internal BoolElement(string name, Color color, bool value, Action<bool> callback)
        : base(name, color, value, (current, _) => !current, callback) { }
}

public sealed class IntElement : ValueElement<int>
{
    internal IntElement(string name, Color color, int value, int increment, int minValue, int maxValue, Action<int> callback)
        : base(name, color, value, (current, reverse) => Math.Clamp(current + (reverse ? -increment : increment), minValue, maxValue), callback) { }
}

public sealed class FloatElement : ValueElement<float>
{
    internal FloatElement(string name, Color color, float value, float increment, float minValue, float maxValue, Action<float> callback)
        : base(name, color, value, (current, reverse) => Math.Clamp(current + (reverse ? -increment : increment), minValue, maxValue), callback) { }
}

public sealed class EnumElement : ValueElement<Enum>
{
    internal EnumElement(string name, Color color, Enum value, Action<Enum> callback)
        : base(name, color, value, Next, callback) { }

    private static Enum Next(Enum current, bool reverse)
    {
        var values = Enum.GetValues(current.GetType());
        var index = Array.IndexOf(values, current) + (reverse ? values.Length - 1 : 1);
        return (Enum)values.GetValue(index % values.Length);
    }
}
