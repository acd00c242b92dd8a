using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.Platforms.Messages1006.Messages
{
    /// <summary>
    /// Message that is shown when no Gigalink Module where found.
    /// </summary>
    /// <remarks>
    /// If .GetMessageText is called on this Message object it will construct a 
    /// display of this message. In most cases only the return parameter is 
    /// necessary. If you want you can modify the layout of this 
    /// message by customizing the functions:
    /// .DisplayFormatMessage .DisplayFormatResolutions
    /// In this way you can change markup properties of the display string. 
    /// (e.g. text color, text font)
    /// They take precedence before all default markup properties...

    /// </remarks>
    public class NoGigalinkModule : BaseMessage
    {
        /// <summary>
        /// All three messages share module name and main and sub module numbers; MessageCode alone
        /// tells them apart, so codes must stay unique within this module.
        /// </summary>
        public NoGigalinkModule(string param1)
            : base(Severity.Warning)
        {
            // set attributes
            // modify (for performance reasons only) if you have more than 10 parameters
            // or your messages need constant change of attributes
            
            this.ModuleName=@"ds1006Platform";
            this.MainModuleNumber=6;
            this.SubModuleNumber=1816;
            this.MessageCode=1;
            this.DialogFormat=DialogFormat.CloseOnly;
		    // Parameters are numbered by the order of AddParameter calls, so the message text
		    // placeholders depend on this order.
		    this.AddParameter(param1);
        }
    }

    /// <summary>
    /// Message that is shown when the Core of a Module would be occupied.
    /// </summary>
    /// <remarks>
    /// If .GetMessageText is called on this Message object it will construct a 
    /// display of this message. In most cases only the return parameter is 
    /// necessary. If you want you can modify the layout of this 
    /// message by customizing the functions:
    /// .DisplayFormatMessage .DisplayFormatResolutions
    /// In this way you can change markup properties of the display string. 
    /// (e.g. text color, text font)
    /// They take precedence before all default markup properties...

    /// </remarks>
    public class MCCoreOccupied : BaseMessage
    {
        /// <summary>
        /// Takes an object rather than a string, so any value can be passed and is added as the
        /// single parameter.
        /// </summary>
        public MCCoreOccupied(object param1)
            : base(Severity.Error)
        {
            // set attributes
            // modify (for performance reasons only) if you have more than 10 parameters
            // or your messages need constant change of attributes
            
            this.ModuleName=@"ds1006Platform";
            this.MainModuleNumber=6;
            this.SubModuleNumber=1816;
            // Error severity, unlike the warning in NoGigalinkModule.
            this.MessageCode=2;
            this.DialogFormat=DialogFormat.CloseOnly;
		    this.AddParameter(param1);
        }
    }

    /// <summary>
    /// Message that informs that the firmware of the module is old and has to be updated.
    /// </summary>
    /// <remarks>
    /// If .GetMessageText is called on this Message object it will construct a 
    /// display of this message. In most cases only the return parameter is 
    /// necessary. If you want you can modify the layout of this 
    /// message by customizing the functions:
    /// .DisplayFormatMessage .DisplayFormatResolutions
    /// In this way you can change markup properties of the display string. 
    /// (e.g. text color, text font)
    /// They take precedence before all default markup properties...

    /// </remarks>
    public class MCOldFirmware : BaseMessage
    {
        public MCOldFirmware(string param1, string param2, string param3)
            : base(Severity.Error)
        {
            // set attributes
            // modify (for performance reasons only) if you have more than 10 parameters
            // or your messages need constant change of attributes
            
            this.ModuleName=@"ds1006Platform";
            this.MainModuleNumber=6;
            this.SubModuleNumber=1816;
            this.MessageCode=3;
            this.DialogFormat=DialogFormat.CloseOnly;
		    // Three parameters added in constructor order; reordering them swaps what the message
		    // text shows.
		    this.AddParameter(param1);
		    this.AddParameter(param2);
		    this.AddParameter(param3);
        }
    }


}
