/*
 * Wraps a ZoneAlias for one product, and its name, picture, color, mode and type are read from and
 * written to that alias, so changes are shared by anything else holding it. The constructor also
 * normalises the alias: it applies the given mode, maps DoNotUse to Sources and assigns a random
 * color when none is set.
 */
using System;
using System.Linq;

namespace ObvaVo.Switch
{
    public class SwitchZone
    {
        public const string DefaultZonePicture = "DefaultZone.png";
        
        public LorroRel Product { get; protected set; }
        public ZoneAlias ZoneAlias { get; protected set; }

        public string Name
        {
            get
            {
                return ZoneAlias.Name;
            }
            set
            {
                ZoneAlias.Name = value;
            }
        }

        public String Picture
        {
            get
            {
                return ZoneAlias.Picture;
            }
            set
            {
                ZoneAlias.Picture = value;
            }
        }

        public String ZoneColor
        {
            get
            {
                return ZoneAlias.BackgroundColor;
            }
            set
            {
                ZoneAlias.BackgroundColor = value;
            }
        }

        public ESystemMode ZoneMode { 
            get
            {
                return ZoneAlias.ZoneMode;
            }
            set
            {
                ZoneAlias.ZoneMode = value;
            }
        }

        public EZoneType ZoneType
        {
            get
            {
                return ZoneAlias.ZoneType;
            }
            set
            {
                ZoneAlias.ZoneType = value;
            }
        }

        protected T RandomEnum<T>()
        {
            Array values = Enum.GetValues(typeof(T));
            // Random.Next excludes its upper bound, so any of the values.Length enum members can
            // be picked and none past the end.
            return (T)values.GetValue(NextZoneColor.Next(0, values.Length));
        }

        public SwitchZone(LorroRel product, ESystemMode mode, ZoneAlias zoneAlias)
        {
            Product = product;
            ZoneAlias = zoneAlias;
            ZoneMode = mode;
            ZoneType = zoneAlias.ZoneType == EZoneType.DoNotUse ? EZoneType.Sources : zoneAlias.ZoneType;
            // Only an exact empty string counts as unset; a null color is kept.
            if (ZoneColor == "")
            {
                //choose a color
                ZoneColor = UiHelper.ColorsList[NextZoneColor.Next(0, UiHelper.ColorsList.Count())];
            }
        }

        /// <summary>
        /// One generator shared by every zone and by RandomEnum.
        /// </summary>
        protected static Random NextZoneColor = new Random();
    }
}
