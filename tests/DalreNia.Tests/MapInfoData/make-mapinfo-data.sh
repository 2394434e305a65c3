#!/bin/sh
# Makes the MapInfo test tables with Debian's gdal-bin (apt-get install gdal-bin); not run by CI.
# A small MIF/MID source (a point, a 2-point line, a polyline, a region with a hole and a text
# label, coordinates in whole quarters) is converted by ogr2ogr into:
#   shapes.tab/.dat/.map/.id   all five features
#   nolabel.tab/...            the same without the text label
#   shapes.mif/.mid            the five features as GDAL writes MIF
#   unlabelled.mif/.mid        the same without the text label
#   longlabel.tab/...          one text label of 600 characters, longer than a coordinate block
set -e
cd "$(dirname "$0")"
src=$(mktemp -d)
cat > "$src/source.mif" <<'MIF'
Version 300
Charset "Neutral"
Delimiter ","
CoordSys Earth Projection 1, 104
Columns 5
  name Char(16)
  code Integer
  area Decimal(10,2)
  built Date
  kind Char(8)
Data

Point 2.5 3.5
    Symbol (35,255,12)
Line 0 0 4 4
    Pen (2,2,16711680)
Pline 3
5 5
6 7
8 6.5
    Pen (3,2,255)
Region 2
  5
10 10
20 10
20 20
10 20
10 10
  5
12 12
14 12
14 14
12 14
12 12
    Pen (1,2,0)
    Brush (2,65280,16777215)
Text
    "Label A"
    1 8 3 8.5
    Font ("Arial",0,0,0)
MIF
cat > "$src/source.mid" <<'MID'
"Well A",1,0,20010203,"point"
"Canal",2,12.5,20020304,"line"
"Road",3,7.25,,"line"
"Park",4,96,20040506,"region"
"Label, east",5,0,,"label"
MID
cat > "$src/long.mif" <<MIF
Version 300
Charset "Neutral"
Delimiter ","
CoordSys Earth Projection 1, 104
Columns 1
  name Char(16)
Data

Text
    "$(printf '%0300d' 0 | tr 0 x)$(printf '%0300d' 0 | tr 0 y)"
    1 8 3 8.5
    Font ("Arial",0,0,0)
MIF
echo '"long"' > "$src/long.mid"
rm -f shapes.* nolabel.* unlabelled.* longlabel.*
ogr2ogr -f "MapInfo File" shapes.tab "$src/source.mif"
ogr2ogr -f "MapInfo File" -where "kind <> 'label'" nolabel.tab "$src/source.mif"
ogr2ogr -f "MapInfo File" -dsco FORMAT=MIF shapes.mif "$src/source.mif"
ogr2ogr -f "MapInfo File" -dsco FORMAT=MIF -where "kind <> 'label'" unlabelled.mif "$src/source.mif"
ogr2ogr -f "MapInfo File" longlabel.tab "$src/long.mif"
rm -rf "$src"
