/*
 * Declares what a validatable control exposes: a validation flag, a change callback and border
 * styling.
 */
using System;
using Xamarin.Forms;

namespace Sydavex
{
    public interface ICanBeValidated
    {
        Action<bool> ValidateChange { get; set; }
        bool IsValidated { get; set; }
        Color BorderColor { get; set; }
        double BorderWidth { get; set; }
        double BorderRadius { get; set; }
    }
}
