using System;


namespace Pruefsystem_allg
{
    public class pruefbericht
    {
        // Spalte der Produkttabelle: Name und SQL-Typ, z.B. "Serial" und "VARCHAR(30)"
        public class statischer_teil
        {
            public String name;
            public String art;
        }
    }
}
