/*
 * Tracks validation errors raised inside the element it is attached to and reports whether none
 * remain. Validation.ErrorEvent bubbles up from bindings that notify on errors; each Added raises
 * and each Removed lowers a count, and the element's DataContext, when it implements
 * IValidationExceptionHandler, gets IsValid true only while the count is zero.
 */
namespace SolteZo.ViewModel
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    public class ValidationExceptionBehavior : Behavior<FrameworkElement>
    {
        private int _validationExceptionCount;

        protected override void OnAttached()
        {
            this.AssociatedObject.AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(OnValidationError));
        }

        private IValidationExceptionHandler GetValidationExceptionHandler()
        {
            if (this.AssociatedObject.DataContext is IValidationExceptionHandler)
            {
                return this.AssociatedObject.DataContext as IValidationExceptionHandler;
            }
            return null;
        }

        private void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            try
            {
                IValidationExceptionHandler validationExceptionHandler = this.GetValidationExceptionHandler();
                UIElement originalSource = e.OriginalSource as UIElement;
                // Events arriving with no such DataContext, or from a source that is not a
                // UIElement, are not counted at all.
                if ((validationExceptionHandler == null) || (originalSource == null))
                {
                    return;
                }
                if (e.Action == ValidationErrorEventAction.Added)
                {
                    this._validationExceptionCount++;
                }
                else if (e.Action == ValidationErrorEventAction.Removed)
                {
                    this._validationExceptionCount--;
                }
                validationExceptionHandler.IsValid = this._validationExceptionCount == 0;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }
    }
}
