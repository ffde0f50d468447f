/*
 * Declares the tone and level enums used for display, ordered only by their declaration.
 */
using EvsaNex.App.Art;

using EvsaNex.App.Services;



namespace EvsaNex.App.ViewModels;



public enum ChipTone { None, Good, Bad, Accent, Info, Sleep, Warning }



public enum HomeTone { Plain, Good, Bad, Missing }



public enum GaugeLevel { Good, Watch, Bad }



public enum StatementTone { Heading, Line, Total, Net, Missing }
