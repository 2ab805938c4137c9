/*
 * Combines statistics already held by a Robot and by lists of Entrada, Sortida, Apilador and
 * Girador machines into per-row totals for the whole system. The alarm methods work in two steps.
 * First they sum counts and durations per machine, or per product merged by ProducteId. Then they
 * turn each sum into a share of the grand total. The stop methods do the same from Sortida stops,
 * and for frequent stops also from the Robot, merging rows by ParadaId. Each row takes its colour
 * from its position in build order before the list is sorted, so colours follow rows rather than
 * rank. The aggregation methods only read what the machines already hold, so callers must fill
 * those collections first; ObtenirNomVia is the only method here that queries the database.
 */
using IoT_Web;
using IoT_Web.InfoSessio;
using IoT_Web.Maquines;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

public partial class Paletitzador : Maquina
{
    #region OBTENCIÓ DADES SISTEMA

    /*********/
    /* ALARMES */
    /*********/

    /// <summary>
    /// Funció que retorna la llista amb el número d'alarmes i el percentatge total de totes les màquines que composen el sistema
    /// </summary>
    /// <param name="robot"></param>
    /// <param name="entrades"></param>
    /// <param name="sortides"></param>
    /// <param name="apiladors"></param>
    /// <param name="giradors"></param>
    /// <returns></returns>
    public static List<AlarmesTotals> ObtenirAlarmesTotals(Robot robot, List<Entrada> entrades, List<Sortida> sortides, List<Apilador> apiladors, List<Girador> giradors)
    {
        //Creem la llista resultant
        List<AlarmesTotals> aux = new List<AlarmesTotals>();

        //Control de l'assignació de colors
        int numAlarmesTotals = 0;
        // Running index into the colour lists. It advances once per emitted row and is shared by
        // the robot and every machine kind. So the third row built takes the third colour of its
        // own machine's LlistaColorsAlarmes, whichever kind that machine is.
        int numColors = 0;

        // Each flag is set when at least one machine of that kind has alarms, and it gates that
        // kind's row-building pass below.
        bool entrada = false;
        bool sortida = false;
        bool apilador = false;
        bool girador = false;


        //Temps totals en els que han pasat les alarmes
        TimeSpan tempsAlariesTotal = TimeSpan.Zero;

        //Afegim les alarmes del robot
        numAlarmesTotals += robot.Alarmes.Count;

        //Comprovem que la màquina de cada línea tingui alarmes per afegir-les al cómput.
        #region Entrades / Sortides / Apiladors 
        foreach (Entrada e in entrades)
        {
            // This first pass only adds up counts, because every row's Percentatge divides by the
            // grand total, and that total must be complete before any row is built.
            if (e.Alarmes.Count() > 0)
            {
                numAlarmesTotals += e.Alarmes.Count();
                entrada = true;
            }
        }

        // Sortides, Apiladors and Giradors are counted by the same rule, and their counts join the
        // robot's count in numAlarmesTotals.
        foreach (Sortida s in sortides)
        {
            if (s.Alarmes.Count() > 0)
            {
                numAlarmesTotals += s.Alarmes.Count();
                sortida = true;
            }
        }

        foreach (Apilador a in apiladors)
        {
            if (a.Alarmes.Count() > 0)
            {
                numAlarmesTotals += a.Alarmes.Count();
                apilador = true;
            }
        }

        foreach (Girador g in giradors)
        {
            if (g.Alarmes.Count() > 0)
            {
                numAlarmesTotals += g.Alarmes.Count();
                girador = true;
            }
        } 
        #endregion

        // With no alarms anywhere, no rows are built and the empty list is returned, so the
        // divisions below never see a zero count.
        if (numAlarmesTotals > 0)
        {
            // The robot row is built first when the robot has alarms, so it takes colour index 0
            // and the machines after it start from index 1.
            if (robot.Alarmes.Count > 0)
            {
                TimeSpan tempsAux = TimeSpan.Zero;

                foreach (Alarma alarma in robot.Alarmes)
                {
                    // Each duration feeds two sums: the system-wide total, which is later used for
                    // PercentatgeDuracio, and this machine's own total, which becomes the row's
                    // Duracio.
                    tempsAlariesTotal += alarma.Duracio;

                    tempsAux += alarma.Duracio;
                }

                // Example: a robot with 3 alarms and one Entrada with 1 give a total of 4. The
                // robot row gets 3 / 4 * 100 = 75.00 and the Entrada row gets 25.00, each rounded
                // to two decimals.
                AlarmesTotals objAux = new AlarmesTotals()
                {
                    Nom = robot.NomTraduit,
                    NumAlarmesTotals = robot.Alarmes.Count,
                    Percentatge = Math.Round((double)(robot.Alarmes.Count) / (double)numAlarmesTotals * 100, 2),
                    Duracio = tempsAux,
                    Color = robot.LlistaColorsAlarmes[numColors]
                };

                aux.Add(objAux);
                numColors++;
            }

            #region Entrades
            if (entrada)
            {
                // Machines without alarms are skipped here just as in the counting pass, so they
                // produce no row and use up no colour index.
                foreach (Entrada e in entrades)
                {
                    if (e.Alarmes.Count() > 0)
                    {
                        TimeSpan tempsAux = TimeSpan.Zero;

                        foreach (Alarma alarma in e.Alarmes)
                        {
                            tempsAlariesTotal += alarma.Duracio;

                            tempsAux += alarma.Duracio;
                        }

                        AlarmesTotals objAux = new AlarmesTotals()
                        {
                            Nom = e.NomTraduit,
                            NumAlarmesTotals = e.Alarmes.Count(),
                            Percentatge = Math.Round((double)(e.Alarmes.Count()) / (double)numAlarmesTotals * 100, 2),
                            Duracio = tempsAux,
                            Color = e.LlistaColorsAlarmes[numColors]
                        };

                        aux.Add(objAux);
                        // The colour index moves on only after a row is added, keeping colours
                        // consecutive across the rows actually emitted.
                        numColors++;
                    }

                }
            }
            #endregion

            #region Sortides
            if (sortida)
            {
                // Same steps as for Entrades: sum this machine's durations into both totals, then
                // build its row with the next colour from its own list.
                foreach (Sortida s in sortides)
                {
                    if (s.Alarmes.Count() > 0)
                    {
                        TimeSpan tempsAux = TimeSpan.Zero;

                        foreach (Alarma alarma in s.Alarmes)
                        {
                            tempsAlariesTotal += alarma.Duracio;

                            tempsAux += alarma.Duracio;

                        }

                        AlarmesTotals objAux = new AlarmesTotals()
                        {
                            Nom = s.NomTraduit,
                            NumAlarmesTotals = s.Alarmes.Count(),
                            Percentatge = Math.Round((double)(s.Alarmes.Count()) / (double)numAlarmesTotals * 100, 2),
                            Duracio = tempsAux,
                            Color = s.LlistaColorsAlarmes[numColors]
                        };

                        aux.Add(objAux);
                        numColors++;
                    }

                }
            }
            #endregion

            #region Apiladors
            if (apilador)
            {
                // Apiladors follow the same row-building steps, and their alarm durations also go
                // into tempsAlariesTotal.
                foreach (Apilador a in apiladors)
                {
                    if (a.Alarmes.Count() > 0)
                    {
                        TimeSpan tempsAux = TimeSpan.Zero;
                        string duracio = string.Empty;

                        foreach (Alarma alarma in a.Alarmes)
                        {
                            tempsAlariesTotal += alarma.Duracio;

                            tempsAux += alarma.Duracio;

                            duracio += alarma.Duracio.ToString();
                        }

                        AlarmesTotals objAux = new AlarmesTotals()
                        {
                            Nom = a.NomTraduit,
                            NumAlarmesTotals = a.Alarmes.Count(),
                            Percentatge = Math.Round((double)(a.Alarmes.Count()) / (double)numAlarmesTotals * 100, 2),
                            Duracio = tempsAux,
                            Color = a.LlistaColorsAlarmes[numColors]
                        };

                        aux.Add(objAux);
                        numColors++;
                    }
                }
            }
            #endregion

            #region Giradors
            if (girador)
            {
                // Giradors are handled last, so their rows take the highest colour indexes.
                foreach (Girador g in giradors)
                {
                    if (g.Alarmes.Count() > 0)
                    {
                        TimeSpan tempsAux = TimeSpan.Zero;

                        foreach (Alarma alarma in g.Alarmes)
                        {
                            tempsAlariesTotal += alarma.Duracio;

                            tempsAux += alarma.Duracio;
                        }

                        AlarmesTotals objAux = new AlarmesTotals()
                        {
                            Nom = g.NomTraduit,
                            NumAlarmesTotals = g.Alarmes.Count(),
                            Percentatge = Math.Round((double)(g.Alarmes.Count()) / (double)numAlarmesTotals * 100, 2),
                            Duracio = tempsAux,
                            Color = g.LlistaColorsAlarmes[numColors]
                        };

                        aux.Add(objAux);
                        numColors++;
                    }
                }
            }
            #endregion

            // Duration shares can only be computed now, since tempsAlariesTotal is complete only
            // after every machine kind has been summed. Example: a machine with 30 s of alarms out
            // of 120 s in total gets 25.00.
            foreach (AlarmesTotals alarmes in aux)
            {
                alarmes.PercentatgeDuracio = (alarmes.Duracio.TotalMilliseconds / tempsAlariesTotal.TotalMilliseconds) * 100;
                alarmes.PercentatgeDuracio = Math.Round(alarmes.PercentatgeDuracio, 2);
            }

            // Sorting happens after colours are assigned, so a row keeps its colour when it moves.
            // Rows with equal shares keep their build order, because OrderByDescending is a stable
            // sort.
            aux = aux.OrderByDescending(a => a.Percentatge).ToList();

        }


        return aux;
    }

    /// <summary>
    /// Funció que retorna la llista amb el número d'alarmes de cada producte i el seu percentatge de totes les màquines que composen el sistema
    /// </summary>
    /// <param name="robot"></param>
    /// <param name="entrades"></param>
    /// <param name="sortides"></param>
    /// <param name="apiladors"></param>
    /// <param name="giradors"></param>
    /// <returns></returns>
    public static List<AlarmesTotals> ObtenirProductesAlarmesTotals(Robot robot, List<Entrada> entrades, List<Sortida> sortides, List<Apilador> apiladors, List<Girador> giradors)
    {
        //Creem la llista resultant
        List<Maquina.EstadistiquesProducte> productesAux = new List<Maquina.EstadistiquesProducte>();
        // One output row per distinct product across all machines.
        List<AlarmesTotals> aux = new List<AlarmesTotals>();

        // Indexes Constants.LlistaColorsProducte in merged-list order; colours here do not come
        // from any machine.
        int numColors = 0;

        #region PRODUCTES_Alarmes
        //Afegim els productes del robot
        if (robot.ProductesAlarmaFrequents.Count() > 0)
        {
            // Robot products seed the accumulator, with CopiarProducte applied to each entry of
            // the robot's list.
            productesAux = robot.ProductesAlarmaFrequents.Select(CopiarProducte).ToList();
        }

        //Afegim els productes de la resta de màquines
        #region Entrades / Sortides / Apiladors 
        if (entrades.Count() > 0)
        {
            // Each product is merged by ProducteId. If the id is already held, its Quantitat and
            // Duracio are added onto that entry; otherwise the entry is appended.
            foreach (Entrada e in entrades)
            {
                if (e.ProductesAlarmaFrequents.Count() > 0)
                {
                    foreach (EstadistiquesProducte producte in e.ProductesAlarmaFrequents)
                    {
                        if (productesAux.Count() > 0)
                        {
                            if (productesAux.Any(x => x.ProducteId == producte.ProducteId))
                            {
                                productesAux.Find(x => x.ProducteId == producte.ProducteId).Quantitat += producte.Quantitat;
                                productesAux.Find(x => x.ProducteId == producte.ProducteId).Duracio += producte.Duracio;
                            }
                            else
                            {
                                productesAux.Add(producte);
                            }
                        }
                        else
                        {
                            // While the accumulator is still empty, this machine's whole list is
                            // assigned as the accumulator. The break then leaves the inner loop,
                            // because all of this machine's products are already in it.
                            productesAux = e.ProductesAlarmaFrequents;
                            break;
                        }

                    }

                }



            }
        }

        // Sortides are merged by the same rule, followed by Apiladors and then Giradors.
        if (sortides.Count() > 0)
        {
            foreach (Sortida s in sortides)
            {
                if (s.ProductesAlarmaFrequents.Count() > 0)
                {
                    foreach (EstadistiquesProducte producte in s.ProductesAlarmaFrequents)
                    {
                        if (productesAux.Count() > 0)
                        {
                            if (productesAux.Any(x => x.ProducteId == producte.ProducteId))
                            {
                                productesAux.Find(x => x.ProducteId == producte.ProducteId).Quantitat += producte.Quantitat;
                                productesAux.Find(x => x.ProducteId == producte.ProducteId).Duracio += producte.Duracio;
                            }
                            else
                            {
                                productesAux.Add(producte);
                            }
                        }
                        else
                        {
                            productesAux = s.ProductesAlarmaFrequents;
                            break;
                        }

                    }

                }



            }
        }

        // The Apiladors' products merge into the same accumulator by ProducteId.
        if (apiladors.Count() > 0)
        {
            foreach (Apilador a in apiladors)
            {
                if (a.ProductesAlarmaFrequents.Count() > 0)
                {
                    foreach (EstadistiquesProducte producte in a.ProductesAlarmaFrequents)
                    {
                        if (productesAux.Count() > 0)
                        {
                            if (productesAux.Any(x => x.ProducteId == producte.ProducteId))
                            {
                                productesAux.Find(x => x.ProducteId == producte.ProducteId).Quantitat += producte.Quantitat;
                                productesAux.Find(x => x.ProducteId == producte.ProducteId).Duracio += producte.Duracio;
                            }
                            else
                            {
                                productesAux.Add(producte);
                            }
                        }
                        else
                        {
                            productesAux = a.ProductesAlarmaFrequents;
                            break;
                        }

                    }

                }


            }
        }

        // The Giradors' products merge last.
        if (giradors.Count() > 0)
        {
            foreach (Girador g in giradors)
            {
                if (g.ProductesAlarmaFrequents.Count() > 0)
                {
                    foreach (EstadistiquesProducte producte in g.ProductesAlarmaFrequents)
                    {
                        if (productesAux.Count() > 0)
                        {
                            if (productesAux.Any(x => x.ProducteId == producte.ProducteId))
                            {
                                productesAux.Find(x => x.ProducteId == producte.ProducteId).Quantitat += producte.Quantitat;
                                productesAux.Find(x => x.ProducteId == producte.ProducteId).Duracio += producte.Duracio;
                            }
                            else
                            {
                                productesAux.Add(producte);
                            }
                        }
                        else
                        {
                            productesAux = g.ProductesAlarmaFrequents;
                            break;
                        }

                    }

                }



            }
        } 
        #endregion

        //Variables per recollir les dades de les alarmes i calcular percentatges.
        TimeSpan dataAux = TimeSpan.Zero;
        // Sum of Quantitat over the merged products; every product's Percentatge is its share of
        // this sum.
        int numAlarmesTotals = 0;

        //Si hi ha algún producte, recorrem la llista per sumar totes les alarmes de cada producte i també per calcular el valor percentual de cada producte respecte al total de alarmes generals de la màquina
        if (productesAux.Count() > 0)
        {
            // Both totals are taken over the merged list, so each share is measured against all
            // product alarms across the system. Example: product A with 6 and product B with 2
            // give 75.00 and 25.00.
            foreach (EstadistiquesProducte producte in productesAux)
            {
                dataAux += producte.Duracio;
                numAlarmesTotals += producte.Quantitat;
            }

            foreach (EstadistiquesProducte producte in productesAux)
            {
                // Nom holds the product id itself, and PercentatgeDuracio is computed directly
                // here because dataAux is already complete.
                AlarmesTotals aux2 = new AlarmesTotals()
                {
                    Nom = producte.ProducteId,
                    NumAlarmesTotals = producte.Quantitat,
                    Percentatge = Math.Round((double)producte.Quantitat / (double)numAlarmesTotals * 100, 2),
                    PercentatgeDuracio = Math.Round((producte.Duracio.TotalMilliseconds / dataAux.TotalMilliseconds) * 100, 2),
                    Duracio = producte.Duracio,

                    Color = Constants.LlistaColorsProducte[numColors]
                };
                numColors++;

                aux.Add(aux2);
            }

            // Sorted by count share after the colours are set, so each colour stays with its
            // product.
            aux = aux.OrderByDescending(a => a.Percentatge).ToList();


        }
        #endregion



        return aux;
    }

    /*********/
    /* PARADES */
    /*********/
    /// <summary>
    /// Funció que retorna la llista amb el número de parades i el percentatge total de totes les màquines que composen el sistema
    /// </summary>
    /// <param name="sortides"></param>
    /// <returns></returns>
    public static List<ParadesTotals> ObtenirParadesTotals(List<Sortida> sortides)
    {
        //Creem la llista resultant
        List<ParadesTotals> aux = new List<ParadesTotals>();

        //Control de l'assignació de colors
        int numParadaTotals = 0;
        // Shared colour index into each Sortida's LlistaColorsWarnings, advancing once per Sortida
        // that has stops.
        int numColors = 0;

        bool sortida = false;

        //Temps totals en els que han pasat les parades
        TimeSpan tempsParadesTotals = TimeSpan.Zero;

        #region Sortides
        //Comptem les parades de les sortides
        foreach (Sortida s in sortides)
        {
            // Only Sortida stops are counted; no other machine kind contributes to this total.
            if (s.Parades.Count() > 0)
            {
                numParadaTotals += s.Parades.Count();
                sortida = true;
            }
        }

        // With no stops the empty list is returned, so no share is ever divided by a zero count.
        if (numParadaTotals > 0)
        {
            if (sortida)
            {
                foreach (Sortida s in sortides)
                {
                    if (s.Parades.Count() > 0)
                    {
                        TimeSpan tempsAux = TimeSpan.Zero;

                        foreach (Parada parada in s.Parades)
                        {
                            tempsParadesTotals += parada.Duracio;

                            tempsAux += parada.Duracio;

                        }

                        // Parada shows only the description of the machine's first stop, while
                        // NumAlarmesTotals and Duracio cover all of its stops.
                        ParadesTotals objAux = new ParadesTotals()
                        {
                            Nom = s.NomTraduit,
					        Parada = s.Parades.First().Descripcio,
                            NumAlarmesTotals = s.Parades.Count(),
                            Percentatge = Math.Round((double)(s.Parades.Count()) / (double)numParadaTotals * 100, 2),
                            Duracio = tempsAux,
                            Color = s.LlistaColorsWarnings[numColors]
                        };

                        aux.Add(objAux);
                        numColors++;
                    }

            }
        }

            // Duration shares come after the loop, once tempsParadesTotals holds every Sortida's
            // stop time. Example: 10 min of 40 min gives 25.00.
            foreach (ParadesTotals parades in aux)
            {
                parades.PercentatgeDuracio = (parades.Duracio.TotalMilliseconds / tempsParadesTotals.TotalMilliseconds) * 100;
                parades.PercentatgeDuracio = Math.Round(parades.PercentatgeDuracio, 2);
            }

            
        }
        #endregion
        return aux;
    }

    /// <summary>
    /// Funció que retorna la llista amb el número de parades i el percentatge de cadascuna de les parades que es generen a les màquines que composen el sistema
    /// </summary>
    /// <param name="sortides"></param>
    /// <param name="robot"></param>
    /// <returns></returns>
    public static List<ParadesTotals> ObtenirParadesFrequentsTotals(List<Sortida> sortides, Robot robot)
    {
        List<ParadesTotals> aux = new List<ParadesTotals>();
        List<ParadesTotals> paradesMaquines = new List<ParadesTotals>();
        // Index into Constants.LlistaColorsWarnings, advancing once per distinct stop id.
        int n = 0;
        // Used only to test whether any frequent stop exists on a Sortida or on the robot.
        int cantidadTotal = 0;

        // Grand totals across all groups, used as the denominators when the final percentages are
        // computed.
        TimeSpan contadorDuracioTotal = new TimeSpan();
        int contadorQuantitiatTotal = 0;

        foreach (Sortida s in sortides)
        {
            if (s.ParadesFrequents.Count() > 0)
            {
                cantidadTotal+= s.ParadesFrequents.ToList().Count();
            }
        }
        cantidadTotal += robot.ParadesFrequents.ToList().Count();

        if (cantidadTotal > 0)
        {
            foreach (Sortida s in sortides)
            {
                if (s.ParadesFrequents.Count() > 0)
                {
                    foreach (Maquina.EstadistiquesParada p in s.ParadesFrequents)
                    {
                        // Each frequent stop becomes a row carrying its source machine's name. The
                        // percentages copied from it are replaced later by system-wide values.
                        ParadesTotals aux2 = new ParadesTotals()
                        {
                            ParadaId = p.ParadaId,
                            Nom = s.NomTraduit,
                            Parada = p.Descripcio,
                            NumAlarmesTotals = p.Quantitat,
                            Percentatge = p.Percentatge,
                            PercentatgeDuracio = p.PercentatgeDuracio,
                            Duracio = p.Duracio
                        };
                        paradesMaquines.Add(aux2);
                    }
                }
            }

            if (robot.ParadesFrequents.Count() > 0)
            {
                // Robot stops are flattened the same way, so they can merge with Sortida stops
                // that have the same id.
                foreach (Maquina.EstadistiquesParada p in robot.ParadesFrequents)
                {
                    ParadesTotals aux2 = new ParadesTotals()
                    {
                        ParadaId = p.ParadaId,
                        Nom = robot.NomTraduit,
                        Parada = p.Descripcio,
                        NumAlarmesTotals = p.Quantitat,
                        Percentatge = p.Percentatge,
                        PercentatgeDuracio = p.PercentatgeDuracio,
                        Duracio = p.Duracio
                    };
                    paradesMaquines.Add(aux2);
                }
            }


            // Rows from different machines are grouped by ParadaId, so the same stop on a Sortida
            // and on the robot becomes a single row.
            IEnumerable<IGrouping<int, ParadesTotals>> idsUnicos = paradesMaquines.GroupBy(a => a.ParadaId);

            foreach (var item in idsUnicos)
            {
                List<ParadesTotals> auxItem =  item.ToList();
                TimeSpan contadorDuracio = new TimeSpan();
                int contadorQuantitiat = 0;

                ParadesTotals aux2 = new ParadesTotals()
                {
                    ParadaId = item.Key
                };

                // Nom is set to the description from the first Sortida's InfosDescripcions when
                // that dictionary has the id; otherwise Nom stays unset, since the row is created
                // with only ParadaId.
                if (sortides.Count() > 0 && sortides.First().InfosDescripcions.ContainsKey(aux2.ParadaId))
                {
                    aux2.Nom = sortides.First().InfosDescripcions[aux2.ParadaId].Descripcio;
                }

                // Counts and durations are summed over every machine that reported this stop id.
                foreach (ParadesTotals pT in auxItem)
                {
                    contadorDuracio += pT.Duracio;
                    contadorQuantitiat += pT.NumAlarmesTotals;
                }
                contadorDuracioTotal += contadorDuracio;
                contadorQuantitiatTotal += contadorQuantitiat;


                aux2.Duracio = contadorDuracio;
                aux2.NumAlarmesTotals = contadorQuantitiat;
                // The colour is taken in grouping order, before sorting, so it stays with its stop
                // id.
                aux2.Color = Constants.LlistaColorsWarnings[n];

                aux.Add(aux2);
                n++;
            }
            if (aux.Count() > 0)
            {
                // Sorted by total count, highest first.
                aux = aux.OrderByDescending(a => a.NumAlarmesTotals).ToList();
            }

            foreach (ParadesTotals parades in aux)
            {
                // Example: id 5 with 2 stops on a Sortida and 3 on the robot, plus id 7 with 1
                // stop, gives totals of 5 and 1 out of 6, so the shares are 83.33 and 16.67. The
                // duration share uses seconds, which gives the same ratio as milliseconds.
                parades.PercentatgeDuracio = Math.Round((parades.Duracio.TotalSeconds / contadorDuracioTotal.TotalSeconds) * 100, 2);
                parades.Percentatge = Math.Round(((double)parades.NumAlarmesTotals / (double)contadorQuantitiatTotal) * 100, 2);
            }



        }

        return aux;
    }
    #endregion

    #region OBTENCIÓ DADES INFO

    /// <summary>
    /// Funció que retorna el nom d'una via
    /// </summary>
    /// <param name="idVia"></param>
    /// <returns></returns>
    public static String ObtenirNomVia(int idVia)
    {
        // Stays empty when no row matches.
        String res = "";

        // The id is written into the SQL text, and only rows with Tipus 1010 are considered.
        String consulta = String.Format("SELECT * FROM CFG_SubMaquines WHERE Id = {0} AND Tipus = 1010;", idVia);

        // The connection and command are disposed at the end of their using blocks, which also
        // closes the connection.
        using (SqlConnection conn = new SqlConnection(Sessio.GetConnexio()))
        {
            using (SqlCommand comandOMySql = new SqlCommand(consulta, conn))
            {
                conn.Open();
                SqlDataReader reader = comandOMySql.ExecuteReader();

                // If several rows match, each one overwrites res, so the last row read is the one
                // returned.
                while (reader.Read())
                {
                    // The Nom column is cast directly to String.
                    res = (String)reader["Nom"];
                }
            }
        }


        return res;
    }
    #endregion
}
