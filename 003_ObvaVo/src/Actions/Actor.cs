using System;

namespace ObvaVo.Actions
{
    /// <summary>
    /// Actors are abstractions of valvalin products that can be
    /// used in a ScriptBuilder context.
    /// </summary>
    public class Actor
    {
        /// <summary>
        /// Parsed by name from script text in the string constructor, so renaming a member breaks
        /// scripts that use it.
        /// </summary>
        public enum ERole
        {
            Generic,
            NewRubyDevice,
            NewTitanDevice,
            NewSwitchDevice,
            GoldenBoard,
            RX,
            TX,
            Switch,
            NewIoCardDevice,
            RX4,
            TX4,
            TXWP,
            NewRX4Device,
            NewTX4Device,
            NewTXWPDevice,
            RX2,
            TX2
        }

        #region Constructors
        public Actor()
        {
            Name = "Generic";
            Role = ERole.Generic;
        }

        public Actor(string name, string role)
        {
            Name = name;
            // An unknown or misspelled role makes Enum.Parse throw; matching is case-sensitive.
            Role = (ERole)Enum.Parse(typeof(ERole), role);
        }

        public Actor(LandeNex product)
        {
            Name = "Generic";
            Role = ERole.Generic;
            Product = product;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Defines the functional name associated with this Actor
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Defines the role of this Actor
        /// </summary>
        public ERole Role { get; set; }

        /// <summary>
        /// Associated product
        /// </summary>
        public LandeNex Product { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Returns a friendly string representation of the role of an Actor.
        /// </summary>
        /// <returns>String representation of role.</returns>
        public string RoleToString()
        {
            return RoleToString(Role);
        }

        public bool IsNew
        {
            get
            {
                // Lists every New* role; a new one must be added here or it counts as existing
                // hardware.
                return Role == ERole.NewRubyDevice ||
                    Role == ERole.NewTitanDevice ||
                    Role == ERole.NewIoCardDevice ||
                    Role == ERole.NewRX4Device ||
                    Role == ERole.NewTX4Device ||
                    Role == ERole.NewSwitchDevice ||
                    Role == ERole.NewTXWPDevice;
            }
        }

        /// <summary>
        /// Static version of public instance method.
        /// </summary>
        /// <param name="role">Actor Role</param>
        /// <returns>Actor role as friendly string.</returns>
        public static string RoleToString(ERole role)
        {
            switch (role)
            {
                case ERole.NewRubyDevice:
                    return "new ruby device";
                case ERole.NewRX4Device:
                    return "new RX4 device";
                case ERole.NewTitanDevice:
                    return "new titan device";
                case ERole.NewTX4Device:
                    return "new TX4 device";
                case ERole.NewSwitchDevice:
                    return "new switch device";
                case ERole.Generic:
                    return "generic device";
                case ERole.GoldenBoard:
                    return "golden board device";
                // TX roles report as "receiver tester" and RX roles as "transmitter tester"; the
                // tester plays the opposite side of the unit under test.
                case ERole.TX:
                case ERole.TX4:
                    return "receiver tester device";
                case ERole.RX:
                case ERole.RX4:
                    return "transmitter tester device";
                case ERole.Switch:
                    return "switch device";
                case ERole.NewIoCardDevice:
                    return "new io card device";
                case ERole.NewTXWPDevice:
                    return "new wall plate device";
                default:
                    break;
            }
            // Reached for roles without a case, for example TXWP.
            return "unknown product";
        }
        #endregion
    }
}
