/*
 * Holds the default catalogue of buyer identifier types as Id and label pairs, fifteen entries in
 * all, loaded into every new instance and replaceable through the settable property.
 */
using Esir.Api;

namespace Esir.Core
{
    public class BuyerTypeId
    {
        /// <summary>
        /// Ids come in bands by tens (10–12, 20–23, 30–36, 40), and the values are not contiguous.
        /// Any lookup must match on Id rather than on list position.
        /// </summary>
        public List<BuyerType> BuyerTypes { get; set; } = new List<BuyerType>
        {
            //Dodato je default stanje za Id kupca
            new BuyerType{ Id = 10, Value = "PIB Kupca" },
            new BuyerType{ Id = 11, Value = "JMBG"  },
            new BuyerType{ Id = 12, Value = "PIB i JBKJS"  },
            new BuyerType{ Id = 20, Value = "Broj lične karte"  },
            new BuyerType{ Id = 21, Value = "Broj izbegličke legitimacije"  },
            new BuyerType{ Id = 22, Value = "EBS"  },
            new BuyerType{ Id = 23, Value = "Broj pasoša"  },
            new BuyerType{ Id = 30, Value = "Broj pasoša - strano lice"  },
            new BuyerType{ Id = 31, Value = "Broj Diplomatske legitimacije/LK"  },
            new BuyerType{ Id = 32, Value = "Broj lične karte MKD"  },
            new BuyerType{ Id = 33, Value = "Broj lične karte MNE"  },
            new BuyerType{ Id = 34, Value = "Broj lične karte ALB"  },
            new BuyerType{ Id = 35, Value = "Broj lične karte BIH"  },
            new BuyerType{ Id = 36, Value = "Broj lične karte po Odluci"  },
            new BuyerType{ Id = 40, Value = "Poreski ID iz strane države (TIN)"  }
        };
    }
}
