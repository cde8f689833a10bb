Try our other puzzle game
ad1.png
ad2.png
https://apps.example.com/puzzle