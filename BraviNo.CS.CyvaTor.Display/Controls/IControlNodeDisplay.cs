using BraviNo.CS.CyvaTor.Display.Controls;

namespace BraviNo.CS.CyvaTor.Display.Controls {
    /// <summary>
    /// Interface that is implemented by a ControlNodeFactory Gui Display control
    /// so that it has a method of inspection
    /// </summary>
    interface IControlNodeDisplay<T> where T:ControlNodeFactory {

        /// <summary>
        /// Gets the cached version of the item being displayed on this
        /// control instance
        /// </summary>
        T ItemOnDisplay { get; }

        /// <summary>
        /// Displays the details
        /// </summary>
        /// <param name="item"></param>
        void DisplayDetails(T item);
         
    }
}
